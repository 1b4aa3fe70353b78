/*
 * A mutable two-component integer displacement, the integer twin of DoubleVector. It is what
 * IntegerPoint subtraction yields and what IntegerPoint moves by; IntegerPoint and IntegerSize
 * convert to it explicitly.
 */
using System;

namespace renriTra.Base
{
    public struct IntegerVector
    {
        public IntegerVector(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
