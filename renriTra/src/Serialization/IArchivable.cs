/*
 * What an Archive stores and loads: Store writes the object's fields through the archive's Write
 * calls, and Load reads them back in the same order.
 */
using System;

namespace renriTra.Serialization
{
    public interface IArchivable
    {
        void Store(Archive oArchive);
        void Load(Archive oArchive);
    }
}
