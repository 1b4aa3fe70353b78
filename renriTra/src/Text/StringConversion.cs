/*
 * Turns the public instance fields and read-write properties of an object into name=value lines,
 * and writes such lines back into an object by reflection. Each value goes through the member
 * type's TypeConverter with invariant culture, or through XmlSerializer when the member carries
 * the nested XmlAttribute. Either way it is escaped so it holds no newline or equals sign. Members
 * marked Ignore are skipped, and members equal to their DefaultValue are left out on output;
 * loading with bSetDefaultValues puts those defaults back for every member that no line has set. A
 * callback can veto single members in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


namespace renriTra.Text
{
	public static class StringConversion
	{
		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
		public class IgnoreAttribute : Attribute
		{
		}

		/// <summary>
		/// Inside this class the name XmlAttribute means this marker, not System.Xml.XmlAttribute,
		/// because the nested type is found first.
		/// </summary>
		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
		public class XmlAttribute : Attribute
		{
		}

		public delegate bool ConfirmMemberConversionCallback(string sMemberName, MemberTypes eMemberType);


		/// <summary>
		/// Swaps newlines and equals signs for markers, so the value fits on one line and splitting
		/// a line on '=' yields exactly two parts; "a=b" is written as "a§eq§b".
		/// </summary>
		private static string EscapeString(string sString)
		{
			string sEscaped = sString.Replace(Environment.NewLine, "§br§");
			sEscaped = sEscaped.Replace("=", "§eq§");
			return sEscaped;
		}
		
		private static string UnescapeString(string sString)
		{
			string sUnescaped = sString.Replace("§br§", Environment.NewLine);
			sUnescaped = sUnescaped.Replace("§eq§", "=");
			return sUnescaped;
		}

		/// <summary>
		/// In XML mode the whole value is serialized by its runtime type into a string, and the
		/// converter is unused and may be null. A null value has no runtime type and gives null,
		/// meaning no line.
		/// </summary>
		private static string ConvertObjectToString(object oValue, bool bXml, TypeConverter oConverter)
		{
			if (bXml)
			{
				if (oValue == null)
					return null;
				XmlSerializer oXmlSerializer = new XmlSerializer(oValue.GetType());

				StringBuilder sbXml = new StringBuilder();
				XmlWriter oXmlWriter = XmlWriter.Create(sbXml);
				oXmlSerializer.Serialize(oXmlWriter, oValue);
				oXmlWriter.Close();

				return sbXml.ToString();
			}
			else
				return oConverter.ConvertToInvariantString(oValue);
		}

		private static object ConvertStringToObject(string sSource, bool bXml, TypeConverter oConverter, Type tTarget)
		{
			if (bXml)
			{
				XmlSerializer oXmlSerializer = new XmlSerializer(tTarget);

				TextReader oReader = new StringReader(sSource);
				return oXmlSerializer.Deserialize(oReader);
			}
			else
				return oConverter.ConvertFromInvariantString(UnescapeString(sSource));
		}

		/// <summary>
		/// Only properties with both a public getter and a public setter are written, since
		/// ConvertFromString must be able to set them again. The method returns null, meaning no
		/// line, for ignored members, for values equal to the DefaultValue, and for types whose
		/// converter cannot convert both to and from string.
		/// </summary>
		private static string ConvertPropertyToString(PropertyInfo oProperty, object oSource)
		{
			if (Attribute.GetCustomAttribute(oProperty, typeof(IgnoreAttribute), true) == null)
			{
				MethodInfo oGetter = oProperty.GetGetMethod();

				if (oGetter != null && oProperty.GetSetMethod() != null)
				{
					object oValue = oGetter.Invoke(oSource, new object[]{ });

					DefaultValueAttribute oAttrib = Attribute.GetCustomAttribute(oProperty,
							typeof(DefaultValueAttribute), true) as DefaultValueAttribute;

					// A DefaultValue of null never suppresses output, so such a member is written
					// whenever it converts.
					if (oAttrib == null || oAttrib.Value == null || !oAttrib.Value.Equals(oValue))
					{
						string sString = null;

						if (Attribute.GetCustomAttribute(oProperty, typeof(XmlAttribute)) != null)
							sString = ConvertObjectToString(oValue, true, null);
						else
						{
							TypeConverter oConverter = TypeDescriptor.GetConverter(oProperty.PropertyType);

							if (oConverter != null && oConverter.CanConvertTo(typeof(string)) &&
									oConverter.CanConvertFrom(typeof(string)))
								sString = ConvertObjectToString(oValue, false, oConverter);
						}

						if (sString != null)
							return oProperty.Name + "=" + EscapeString(sString);
					}
				}
			}

			return null;
		}

		private static string ConvertFieldToString(FieldInfo oField, object oSource)
		{
			if (Attribute.GetCustomAttribute(oField, typeof(IgnoreAttribute), true) == null)
			{
				object oValue = oField.GetValue(oSource);

				DefaultValueAttribute oAttrib = Attribute.GetCustomAttribute(oField,
						typeof(DefaultValueAttribute), true) as DefaultValueAttribute;

				if (oAttrib == null || oAttrib.Value == null || !oAttrib.Value.Equals(oValue))
				{
					string sString = null;

					if (Attribute.GetCustomAttribute(oField, typeof(XmlAttribute)) != null)
						sString = ConvertObjectToString(oValue, true, null);
					else
					{
						TypeConverter oConverter = TypeDescriptor.GetConverter(oField.FieldType);

						if (oConverter != null && oConverter.CanConvertTo(typeof(string)) &&
								oConverter.CanConvertFrom(typeof(string)))
							sString = ConvertObjectToString(oValue, false, oConverter);
					}

					if (sString != null)
						return oField.Name + "=" + EscapeString(sString);
				}
			}

			return null;
		}

		/// <summary>
		/// Any exception during conversion or in the setter is swallowed and reported as false, so
		/// the member is not counted as converted. The marker "(none)", or a type with no converter
		/// from string, leaves the value null; for a value-type property, Invoke then passes a
		/// zero-initialized value.
		/// </summary>
		private static bool ConvertPropertyFromString(PropertyInfo oProperty, string sValue, object oTarget)
		{
			MethodInfo oSetter = oProperty.GetSetMethod();
			if (oSetter != null)
			{
				object oValue = null;
				try
				{
					if (Attribute.GetCustomAttribute(oProperty, typeof(XmlAttribute)) != null)
						oValue = ConvertStringToObject(UnescapeString(sValue), true, null, oProperty.PropertyType);
					else
					{
						TypeConverter oConverter = TypeDescriptor.GetConverter(oProperty.PropertyType);
						if (oConverter != null && oConverter.CanConvertFrom(typeof(string)))
							if (sValue != "(none)")
								oValue = ConvertStringToObject(UnescapeString(sValue), false, oConverter, oProperty.PropertyType);
					}

					oSetter.Invoke(oTarget, new object[]{ oValue });

					return true;
				}
				catch (Exception)
				{}
			}

			return false;
		}

		private static bool ConvertFieldFromString(FieldInfo oField, string sValue, object oTarget)
		{
			object oValue = null;
			try
			{
				if (Attribute.GetCustomAttribute(oField, typeof(XmlAttribute)) != null)
					oValue = ConvertStringToObject(UnescapeString(sValue), true, null, oField.FieldType);
				else
				{
					TypeConverter oConverter = TypeDescriptor.GetConverter(oField.FieldType);
					if (oConverter != null && oConverter.CanConvertFrom(typeof(string)))
						if (sValue != "(none)")
							oValue = ConvertStringToObject(UnescapeString(sValue), false, oConverter, oField.FieldType);
				}

				oField.SetValue(oTarget, oValue);

				return true;
			}
			catch (Exception)
			{}

			return false;
		}

		/// <summary>
		/// Sets every public member that has a DefaultValue and is not marked true in
		/// dicExcludeMembers to that default. Properties without a public setter are passed over.
		/// </summary>
		private static void SetDefaultValues(object oInstance, IDictionary<string, bool> dicExcludeMembers)
		{
			MemberInfo[] tMembers = oInstance.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
			foreach (MemberInfo oMember in tMembers)
			{
				if (Attribute.GetCustomAttribute(oMember, typeof(IgnoreAttribute), true) == null)
				{
					if (!dicExcludeMembers.ContainsKey(oMember.Name) || dicExcludeMembers[oMember.Name] == false)
					{
						DefaultValueAttribute oAttrib = Attribute.GetCustomAttribute(oMember,
								typeof(DefaultValueAttribute), true) as DefaultValueAttribute;

						if (oAttrib != null)
						{
							if (oMember.MemberType == MemberTypes.Property)
							{
								MethodInfo oSetter = (oMember as PropertyInfo).GetSetMethod();
								if (oSetter != null)
									oSetter.Invoke(oInstance, new object[]{ oAttrib.Value });
							}
							else if (oMember.MemberType == MemberTypes.Field)
								(oMember as FieldInfo).SetValue(oInstance, oAttrib.Value);
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Members come in the order reflection returns them. Each written member yields one line
		/// and the joined text is trimmed, so an object with nothing to write gives an empty
		/// string. Width 10 and Name "a=b" give "Width=10" and "Name=a§eq§b" on separate lines.
		/// </summary>
		public static string ConvertToString(object oSource, ConfirmMemberConversionCallback fnCallback)
		{
			StringBuilder sbBuilder = new StringBuilder();
			MemberInfo[] tMembers = oSource.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
			foreach (MemberInfo oMember in tMembers)
			{
				string sString = null;
				bool bProceed = true;
				if (fnCallback != null)
					bProceed = fnCallback(oMember.Name, oMember.MemberType);
				if (bProceed)
				{
					if (oMember.MemberType == MemberTypes.Property)
						sString = ConvertPropertyToString(oMember as PropertyInfo, oSource);
					else if (oMember.MemberType == MemberTypes.Field)
						sString = ConvertFieldToString(oMember as FieldInfo, oSource);
				}

				if (sString != null)
					sbBuilder.AppendLine(sString);
			}

			return sbBuilder.ToString().Trim();
		}
		
		public static string ConvertToString(object oSource)
		{
			return ConvertToString(oSource, null);
		}

		public static void ConvertFromString(object oTarget, string sSource, bool bSetDefaultValues, ConfirmMemberConversionCallback fnCallback)
		{
			// Blank lines are dropped. A line that does not split into exactly two parts on '=',
			// or that names no public field or property, is ignored. Name and value are trimmed,
			// so surrounding spaces in a value are lost, and the name is matched case-sensitively.
			string[] aLines = sSource.Split(new string[]{ Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			IDictionary<string, bool> dicConvertedMembers = new Dictionary<string, bool>();
			foreach (string sLine in aLines)
			{
				string[] aPair = sLine.Split('=');
				if (aPair.Length == 2)
				{
					string sMember = aPair[0].Trim();
					string sValue = aPair[1].Trim();
					MemberInfo[] tMembers = oTarget.GetType().GetMember(sMember,
							MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance);
					if (tMembers != null && tMembers.Length > 0)
					{
						MemberInfo oMember = tMembers[0];
						bool bProceed = true;
						if (fnCallback != null)
							bProceed = fnCallback(oMember.Name, oMember.MemberType);
						if (bProceed)
						{
							if (oMember.MemberType == MemberTypes.Property)
								bProceed = ConvertPropertyFromString(oMember as PropertyInfo, sValue, oTarget);
							else if (oMember.MemberType == MemberTypes.Field)
								bProceed = ConvertFieldFromString(oMember as FieldInfo, sValue, oTarget);
							// A member named on two lines makes Add throw ArgumentException the
							// second time, after its value has already been set twice.
							if (bProceed)
								dicConvertedMembers.Add(oMember.Name, true);
						}
					}
				}
			}

			// Runs after all lines, so defaults only fill members that no line has set.
			if (bSetDefaultValues)
				SetDefaultValues(oTarget, dicConvertedMembers);
		}

		public static void ConvertFromString(object oTarget, string sSource, bool bSetDefaultValues)
		{
			ConvertFromString(oTarget, sSource, bSetDefaultValues, null);
		}

		public static void ConvertFromString(object oTarget, string sSource)
		{
			ConvertFromString(oTarget, sSource, false, null);
		}
	}
}
