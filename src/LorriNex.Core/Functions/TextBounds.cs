/*
 * Pairs a piece of text with its rectangle; both are set once at construction and exposed
 * read-only within the assembly.
 */
using Syncfusion.Drawing;
namespace LorriNex.Core.Signing.Functions
{
    internal class TextBounds
	{
		private RectangleF m_bounds;
		private string m_text;
		internal TextBounds(string text, RectangleF bounds)
		{
			m_text = text;
			m_bounds = bounds;
		}
		internal RectangleF Bounds
		{
			get
			{
				return m_bounds;
			}
		}
		internal string Text
		{
			get
			{
				return m_text;
			}
		}
	}

}
