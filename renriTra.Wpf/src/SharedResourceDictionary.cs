/*
 * A resource dictionary whose Source loads each URI once. A static cache maps each URI to the
 * first instance that loaded it, and later instances merge that instance instead of loading the
 * source again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace renriTra.Wpf
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> s_sharedDictionaries =
        new Dictionary<Uri, ResourceDictionary>();
        private Uri _sourceUri;

        public new Uri Source
        {
            get { return _sourceUri; }
            set
            {
                _sourceUri = value;

                // Dictionary keys can't be null, so a null Source throws here.
                if (!s_sharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    s_sharedDictionaries.Add(value, this);
                }
                else
                    MergedDictionaries.Add(s_sharedDictionaries[value]);
            }
        }
    }
}
