/*
 * A text position as column and line, compared by line first and then by column.
 */
using System;

namespace Zalnovel.Model
{
    public struct Place : IEquatable<Place>
    {
        public int Column;
        public int Line;
        public Place(int iChar, int iLine)
        {
            Column = iChar;
            Line = iLine;
        }
        /// <summary>
        /// Changes this value in place; as with any struct, calling it on a copy leaves the
        /// original unchanged.
        /// </summary>
        public void Offset(int dx, int dy)
        {
            Column += dx;
            Line += dy;
        }
        public bool Equals(Place other)
        {
            return Column == other.Column && Line == other.Line;
        }
        public override bool Equals(object obj)
        {
            return obj is Place && Equals((Place) obj);
        }
        public override int GetHashCode()
        {
            return Column.GetHashCode() ^ Line.GetHashCode();
        }
        public static bool operator !=(Place p1, Place p2)
        {
            return !p1.Equals(p2);
        }
        public static bool operator ==(Place p1, Place p2)
        {
            return p1.Equals(p2);
        }
        public static bool operator <(Place p1, Place p2)
        {
            // Line decides first, so (9,1) < (0,2); on equal lines the column decides.
            return p1.Line < p2.Line || (p1.Line <= p2.Line && p1.Column < p2.Column);
        }
        public static bool operator <=(Place p1, Place p2)
        {
            // Equal places, or places earlier by line or column.
            return p1.Equals(p2) || (p1.Line < p2.Line || (p1.Line <= p2.Line && p1.Column < p2.Column));
        }
        public static bool operator >(Place p1, Place p2)
        {
            // Mirrors <, so (0,2) > (9,1).
            return p1.Line > p2.Line || (p1.Line >= p2.Line && p1.Column > p2.Column);
        }
        public static bool operator >=(Place p1, Place p2)
        {
            // Equal places, or places later by line or column.
            return p1.Equals(p2) || (p1.Line > p2.Line || (p1.Line >= p2.Line && p1.Column > p2.Column));
        }
        public static Place Empty
        {
            get
            {
                // The default value, (0,0).
                return default(Place);
            }
        }
        public override string ToString()
        {
            return string.Concat(new object[]
            {
                "(",
                Column,
                ",",
                Line,
                ")"
            });
        }
    }
}
