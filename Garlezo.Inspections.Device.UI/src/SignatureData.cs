using System.Collections.Generic;
using System.Text;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The points of a drawn signature, in the order they were drawn. As text, each stroke is a
    /// run of "x,y" points separated by spaces, and strokes are separated by ";", for example
    /// "10,12 14,15 20,15;30,10 30,20".
    /// </summary>
    public class SignatureData
    {
        private readonly List<SignaturePoint> points = new List<SignaturePoint>();

        /// <summary>
        /// The number of recorded points; 0 means nothing has been drawn.
        /// </summary>
        public int Length => points.Count;

        public void AddPoint(SignatureState state, int x, int y)
        {
            points.Add(new SignaturePoint { State = state, X = x, Y = y });
        }

        public void Clear()
        {
            points.Clear();
        }

        public string GetSignatureAsString()
        {
            var text = new StringBuilder();

            foreach (var point in points)
            {
                // A Start point begins a new stroke.
                if (text.Length > 0)
                {
                    text.Append(point.State == SignatureState.Start ? ";" : " ");
                }

                text.Append(point.X).Append(',').Append(point.Y);
            }

            return text.ToString();
        }

        private class SignaturePoint
        {
            public SignatureState State { get; set; }

            public int X { get; set; }

            public int Y { get; set; }
        }
    }
}
