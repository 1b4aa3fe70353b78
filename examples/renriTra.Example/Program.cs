/*
 * Example use of renriTra: builds a two-layer routing matrix, labels and connects a few
 * crosspoints, stores it as XML, loads it back and prints the loaded matrix.
 */
using System;
using System.IO;
using renriTra.Serialization;
using renriTra.VM;

namespace renriTra.Example
{
    public static class Program
    {
        public static void Main()
        {
            // The loops below use layers 0 and 1, sources 0 to 3 and targets 0 to 2, matching the
            // arguments 2, 3 and 4.
            Matrix oMatrix = new Matrix(2, 3, 4);
            for (int s = 0; s < 4; s++)
            {
                // The 0 is the label slot that GetLabel(0) reads back at the end.
                oMatrix.SetSourceLabel(0, s, 0, "Cam " + (s + 1));
                oMatrix.SetSourceLabel(1, s, 0, "Mic " + (s + 1));
            }
            for (int t = 0; t < 3; t++)
            {
                // 'A' + t gives the labels Mon A, Mon B and Mon C.
                oMatrix.SetTargetLabel(0, t, 0, "Mon " + (char)('A' + t));
                oMatrix.SetTargetLabel(1, t, 0, "Out " + (t + 1));
            }
            oMatrix.Connect(0, 0, 2);
            oMatrix.Connect(0, 1, 2);
            oMatrix.Connect(1, 2, 0);

            MemoryStream oStream = new MemoryStream();
            using (XmlArchive oArchive = new XmlArchive(oStream, true))
            {
                oArchive.Serialize(oMatrix);
            }
            // MemoryStream.ToArray still works after the archive has been disposed, even if that
            // closed the stream.
            byte[] aXml = oStream.ToArray();
            Console.WriteLine("Stored the matrix as {0} bytes of XML.", aXml.Length);

            Matrix oLoaded;
            // A fresh stream over the bytes reads from the start, and false sets the archive up
            // for reading.
            using (XmlArchive oArchive = new XmlArchive(new MemoryStream(aXml), false))
            {
                oLoaded = oArchive.Deserialize<Matrix>();
            }

            for (int l = 0; l < oLoaded.Layers.Count; l++)
            {
                ILayer oLayer = oLoaded[l];
                Console.WriteLine("Layer {0}: {1} targets, {2} sources", l, oLayer.TargetCount, oLayer.SourceCount);
                for (int t = 0; t < oLayer.TargetCount; t++)
                {
                    // A target with no connection gives null and prints "(none)".
                    ISignal oSource = oLoaded.GetConnectedSource(l, t);
                    Console.WriteLine("  {0,-6} <- {1}", oLoaded[l, t].GetLabel(0),
                        oSource == null ? "(none)" : oSource.GetLabel(0));
                }
            }
        }
    }
}
