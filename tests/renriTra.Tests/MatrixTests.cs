/*
 * Tests Matrix, which holds layers of source and target signals. Connect(layer, target, source)
 * routes one target to one source, and a source of -1 clears the route. Valid changes raise events
 * whose handlers already see the new state. Out-of-range indexes change nothing, raise nothing,
 * and make lookups return null or -1. Labels are stored in numbered slots on each signal, and
 * placing a signal past the end of a layer grows it.
 */
using System;
using System.Collections.Generic;
using renriTra.VM;
using Xunit;

namespace renriTra.Tests
{
    public class MatrixTests
    {
        [Fact]
        public void ConnectRoutesAndClearsCrosspointsAndRaisesXpointConnected()
        {
            // Layer 0 of this two-layer matrix is never routed, so its target 2 must still report
            // -1.
            Matrix oMatrix = new Matrix(2, 3, 4);
            // The handler reads the routed index back through the matrix, so each entry records
            // target<source as seen after the change.
            List<string> aEvents = new List<string>();
            // Listeners already see the new state.
            oMatrix.XpointConnected += (s, e) =>
                aEvents.Add(e.Target.Index + "<" + oMatrix.GetConnectedSourceIndex(1, e.Target.Index));

            oMatrix.Connect(1, 2, 3);
            Assert.Same(oMatrix.GetSource(1, 3), oMatrix.GetConnectedSource(1, 2));
            Assert.Equal(-1, oMatrix.GetConnectedSourceIndex(0, 2));

            // Clearing with -1 also raises XpointConnected, so the second entry reads 2<-1.
            oMatrix.Connect(1, 2, -1);
            Assert.Null(oMatrix.GetConnectedSource(1, 2));
            Assert.Equal(new[] { "2<3", "2<-1" }, aEvents);
        }

        [Fact]
        public void InvalidIndexesChangeNothingAndRaiseNothing()
        {
            Matrix oMatrix = new Matrix(1, 2, 2);
            int nEvents = 0;
            oMatrix.XpointConnected += delegate { nEvents++; };
            oMatrix.SourceLabelChanged += delegate { nEvents++; };

            // Each call has one index out of range: target 2, source 2, layer 1, and source 5 for
            // the label.
            oMatrix.Connect(0, 2, 0);
            oMatrix.Connect(0, 0, 2);
            oMatrix.Connect(1, 0, 0);
            oMatrix.SetSourceLabel(0, 5, 0, "x");

            Assert.Equal(0, nEvents);
            // Both indexers and GetSource return null out of range rather than throwing.
            Assert.Null(oMatrix[1]);
            Assert.Null(oMatrix[0, -1]);
            Assert.Null(oMatrix.GetSource(0, 2));
            Assert.Equal(-1, oMatrix.GetConnectedSourceIndex(0, 0));
        }

        [Fact]
        public void LabelsAreSetPerSlotAndRaiseTheirEvents()
        {
            Matrix oMatrix = new Matrix(1, 2, 2);
            List<string> aEvents = new List<string>();
            oMatrix.SourceLabelChanged += (s, e) => aEvents.Add("S" + e.Source.Index + ":" + e.LabelIndex);
            oMatrix.TargetLabelChanged += (s, e) => aEvents.Add("T" + e.Target.Index + ":" + e.LabelIndex);

            // The arguments are layer, signal index, label slot and text, and each setter raises
            // only its own event.
            oMatrix.SetSourceLabel(0, 1, 0, "Cam");
            oMatrix.SetTargetLabel(0, 0, 2, "Mon");

            Assert.Equal(new[] { "S1:0", "T0:2" }, aEvents);
            Assert.Equal("Cam", oMatrix.GetSource(0, 1).GetLabel(0));
            // Slot 2 on an empty list pads slots 0 and 1 with nulls.
            Signal oTarget = (Signal)oMatrix[0, 0];
            Assert.Equal(new[] { null, null, "Mon" }, oTarget.Labels);
            // Asking for a slot past the end of the list returns null.
            Assert.Null(oTarget.GetLabel(3));
        }

        [Fact]
        public void PlacingSignalsBeyondTheEndPadsAndRaisesLayerDimensionsChanged()
        {
            Matrix oMatrix = new Matrix(1, 3, 2);
            List<ILayer> aChanged = new List<ILayer>();
            oMatrix.LayerDimensionsChanged += (s, e) => aChanged.Add(e.Layer);

            Signal oAppended = new Signal();
            // Placing a target exactly at the current count of 3 appends it without raising
            // LayerDimensionsChanged.
            oMatrix.SetTargetAt(0, 3, oAppended);
            Assert.Empty(aChanged);
            Assert.Equal(4, oMatrix[0].TargetCount);

            Signal oFar = new Signal();
            // Placing a source at 5 in a layer of two pads indexes 2 to 4 with null and raises
            // LayerDimensionsChanged once. The placed signal takes index 5.
            oMatrix.SetSourceAt(0, 5, oFar);
            Assert.Same(oMatrix[0], Assert.Single(aChanged));
            Assert.Equal(6, oMatrix[0].SourceCount);
            Assert.Equal(5, oFar.Index);
            Assert.Null(oMatrix.GetSource(0, 3));

            // The new source can be routed at once.
            oMatrix.Connect(0, 3, 5);
            Assert.Same(oFar, oMatrix.GetConnectedSource(0, 3));
        }
    }
}
