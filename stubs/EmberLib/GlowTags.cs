// Stand-in (replacement) for the outside Ember+ library: Glow's numbers and tags, as listed in
// the public Ember+ wire facts.
using BerLib;

namespace EmberLib.Glow
{
    /// <summary>
    /// Type of a GlowValue or GlowMinMax; numbered as ParameterType (Array is an octet string).
    /// </summary>
    public static class GlowValueType
    {
        public const int Null = 0;
        public const int Integer = 1;
        public const int Real = 2;
        public const int String = 3;
        public const int Boolean = 4;
        public const int Array = 7;
    }

    public static class GlowParameterType
    {
        public const int Null = 0;
        public const int Integer = 1;
        public const int Real = 2;
        public const int String = 3;
        public const int Boolean = 4;
        public const int Trigger = 5;
        public const int Enum = 6;
        public const int Octets = 7;
    }

    public static class ParameterType
    {
        public const int Null = GlowParameterType.Null;
        public const int Integer = GlowParameterType.Integer;
        public const int Real = GlowParameterType.Real;
        public const int String = GlowParameterType.String;
        public const int Boolean = GlowParameterType.Boolean;
        public const int Trigger = GlowParameterType.Trigger;
        public const int Enum = GlowParameterType.Enum;
        public const int Octets = GlowParameterType.Octets;
    }

    public static class ParameterAccess
    {
        public const int None = 0;
        public const int Read = 1;
        public const int Write = 2;
        public const int ReadWrite = 3;
    }

    public static class GlowCommandType
    {
        public const int Subscribe = 30;
        public const int Unsubscribe = 31;
        public const int GetDirectory = 32;
        public const int Invoke = 33;
    }

    public static class GlowFieldFlags
    {
        public const int Sparse = -2;
        public const int All = -1;
        public const int Default = 0;
        public const int Identifier = 1;
        public const int Description = 2;
        public const int Tree = 3;
        public const int Value = 4;
        public const int Connections = 5;
    }

    public static class GlowMatrixType
    {
        public const int OneToN = 0;
        public const int OneToOne = 1;
        public const int NToN = 2;
    }

    public static class GlowMatrixAddressingMode
    {
        public const int Linear = 0;
        public const int NonLinear = 1;
    }

    public static class GlowConnectionOperation
    {
        public const int Absolute = 0;
        public const int Connect = 1;
        public const int Disconnect = 2;
    }

    public static class GlowConnectionDisposition
    {
        public const int Tally = 0;
        public const int Modified = 1;
        public const int Pending = 2;
        public const int Locked = 3;
    }

    /// <summary>
    /// Application type numbers of the Glow types.
    /// </summary>
    public static class GlowType
    {
        public const int Root = 0;
        public const int Parameter = 1;
        public const int Command = 2;
        public const int Node = 3;
        public const int ElementCollection = 4;
        public const int StreamEntry = 5;
        public const int StreamCollection = 6;
        public const int StringIntegerPair = 7;
        public const int StringIntegerCollection = 8;
        public const int QualifiedParameter = 9;
        public const int QualifiedNode = 10;
        public const int RootElementCollection = 11;
        public const int StreamDescription = 12;
        public const int Matrix = 13;
        public const int Target = 14;
        public const int Source = 15;
        public const int Connection = 16;
        public const int QualifiedMatrix = 17;
        public const int Label = 18;
        public const int Function = 19;
        public const int QualifiedFunction = 20;
        public const int TupleItemDescription = 21;
        public const int Invocation = 22;
        public const int InvocationResult = 23;
    }

    public static class GlowTags
    {
        static BerTag C(int number)
        {
            return new BerTag(BerClass.Context, number);
        }

        /// <summary>
        /// The application tag that wraps every top-level Glow message.
        /// </summary>
        public static readonly BerTag Root = new BerTag(BerClass.Application, GlowType.Root);

        /// <summary>
        /// Items of every collection and of every SEQUENCE OF are tagged [0].
        /// </summary>
        public static readonly BerTag CollectionItem = C(0);

        public static class Parameter
        {
            public static readonly BerTag Number = C(0);
            public static readonly BerTag Contents = C(1);
            public static readonly BerTag Children = C(2);
        }

        public static class Command
        {
            public static readonly BerTag Number = C(0);
            public static readonly BerTag DirFieldMask = C(1);
            public static readonly BerTag Invocation = C(2);
        }

        public static class Node
        {
            public static readonly BerTag Number = C(0);
            public static readonly BerTag Contents = C(1);
            public static readonly BerTag Children = C(2);
        }

        /// <summary>
        /// The qualified forms of node, parameter, matrix and function hold the path in [0] and
        /// otherwise the fields of the nested forms.
        /// </summary>
        public static class QualifiedNode
        {
            public static readonly BerTag Path = C(0);
        }

        public static class StreamEntry
        {
            public static readonly BerTag StreamIdentifier = C(0);
            public static readonly BerTag StreamValue = C(1);
        }

        public static class StreamCollection
        {
            public static readonly BerTag StreamEntry = C(0);
        }

        public static class StringIntegerPair
        {
            public static readonly BerTag EntryString = C(0);
            public static readonly BerTag EntryInteger = C(1);
        }

        public static class StringIntegerCollection
        {
            public static readonly BerTag StringIntegerPair = C(0);
        }

        public static class StreamDescription
        {
            public static readonly BerTag Format = C(0);
            public static readonly BerTag Offset = C(1);
        }

        public static class Matrix
        {
            public static readonly BerTag Number = C(0);
            public static readonly BerTag Contents = C(1);
            public static readonly BerTag Children = C(2);
            public static readonly BerTag Targets = C(3);
            public static readonly BerTag Sources = C(4);
            public static readonly BerTag Connections = C(5);
        }

        public static class Signal
        {
            public static readonly BerTag Number = C(0);
        }

        public static class Connection
        {
            public static readonly BerTag Target = C(0);
            public static readonly BerTag Sources = C(1);
            public static readonly BerTag Operation = C(2);
            public static readonly BerTag Disposition = C(3);
        }

        public static class Label
        {
            public static readonly BerTag BasePath = C(0);
            public static readonly BerTag Description = C(1);
        }

        public static class TupleItemDescription
        {
            public static readonly BerTag Type = C(0);
            public static readonly BerTag Name = C(1);
        }

        public static class Invocation
        {
            public static readonly BerTag InvocationId = C(0);
            public static readonly BerTag Arguments = C(1);
        }

        public static class InvocationResult
        {
            public static readonly BerTag InvocationId = C(0);
            public static readonly BerTag Success = C(1);
            public static readonly BerTag Result = C(2);
        }

        public static class NodeContents
        {
            public static readonly BerTag Identifier = C(0);
            public static readonly BerTag Description = C(1);
            public static readonly BerTag IsRoot = C(2);
            public static readonly BerTag IsOnline = C(3);
            public static readonly BerTag SchemaIdentifiers = C(4);
        }

        public static class ParameterContents
        {
            public static readonly BerTag Identifier = C(0);
            public static readonly BerTag Description = C(1);
            public static readonly BerTag Value = C(2);
            public static readonly BerTag Minimum = C(3);
            public static readonly BerTag Maximum = C(4);
            public static readonly BerTag Access = C(5);
            public static readonly BerTag Format = C(6);
            public static readonly BerTag Enumeration = C(7);
            public static readonly BerTag Factor = C(8);
            public static readonly BerTag IsOnline = C(9);
            public static readonly BerTag Formula = C(10);
            public static readonly BerTag Step = C(11);
            public static readonly BerTag Default = C(12);
            public static readonly BerTag Type = C(13);
            public static readonly BerTag StreamIdentifier = C(14);
            public static readonly BerTag EnumMap = C(15);
            public static readonly BerTag StreamDescriptor = C(16);
            public static readonly BerTag SchemaIdentifiers = C(17);
        }

        public static class MatrixContents
        {
            public static readonly BerTag Identifier = C(0);
            public static readonly BerTag Description = C(1);
            public static readonly BerTag Type = C(2);
            public static readonly BerTag AddressingMode = C(3);
            public static readonly BerTag TargetCount = C(4);
            public static readonly BerTag SourceCount = C(5);
            public static readonly BerTag MaximumTotalConnects = C(6);
            public static readonly BerTag MaximumConnectsPerTarget = C(7);
            public static readonly BerTag ParametersLocation = C(8);
            public static readonly BerTag GainParameterNumber = C(9);
            public static readonly BerTag Labels = C(10);
            public static readonly BerTag SchemaIdentifiers = C(11);
        }

        public static class FunctionContents
        {
            public static readonly BerTag Identifier = C(0);
            public static readonly BerTag Description = C(1);
            public static readonly BerTag Arguments = C(2);
            public static readonly BerTag Result = C(3);
        }
    }
}
