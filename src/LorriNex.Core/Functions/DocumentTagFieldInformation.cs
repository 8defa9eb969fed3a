/*
 * Holds a tag field's position as X and Y coordinate strings plus a page number, and treats two
 * instances as equal when all three values match.
 */
using System;
using Syncfusion.Drawing;
namespace LorriNex.Core.Signing.Functions
{
    public class DocumentTagFieldInformation : IEquatable<DocumentTagFieldInformation>
    {
        public DocumentTagFieldInformation(string text, RectangleF bounds)
        {
        }

        public string XCoordinate { get; set; }

        public string YCoordinate { get; set; }

        public int PageNumber { get; set; }

        public bool Equals(DocumentTagFieldInformation other)
        {
            // Coordinates are compared as strings, so "1.0" and "1" count as different positions.
            if (this.XCoordinate == other.XCoordinate && this.YCoordinate == other.YCoordinate && this.PageNumber == other.PageNumber)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
