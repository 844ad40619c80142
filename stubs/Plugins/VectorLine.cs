// Stand-in for the Vectrosity asset: VectorLine keeps its points, colour and settings and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public class VectorLine
    {
        public string name;
        public List<Vector3> points3;
        public List<Vector2> points2;
        public float lineWidth;
        public LineType lineType;
        public Transform drawTransform;
        public Color32 color = Color.white;
        public bool active = true;
        public bool isAutoDrawing { get; private set; }
        public int drawCount { get; private set; }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType = LineType.Discrete)
        {
            this.name = name;
            points3 = points;
            lineWidth = width;
            this.lineType = lineType;
        }

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType = LineType.Discrete)
        {
            this.name = name;
            points2 = points;
            lineWidth = width;
            this.lineType = lineType;
        }

        /// <summary>
        /// Draw3DAuto and Draw only record the call here, whereas in Vectrosity they build the
        /// line's mesh, Draw3DAuto then redrawing it every frame.
        /// </summary>
        public void Draw3DAuto() => isAutoDrawing = true;
        public void Draw() => drawCount++;
        public void SetColor(Color32 c) => color = c;

        public void MakeRect(Rect rect)
        {
            float x0 = rect.center.x - rect.width / 2, x1 = rect.center.x + rect.width / 2;
            float y0 = rect.center.y - rect.height / 2, y1 = rect.center.y + rect.height / 2;
            Vector2 a = new Vector2(x0, y0), b = new Vector2(x1, y0), c = new Vector2(x1, y1), d = new Vector2(x0, y1);
            points2 ??= new List<Vector2>();
            points2.Clear();
            if (lineType == LineType.Continuous) points2.AddRange(new[] { a, b, c, d, a });
            else points2.AddRange(new[] { a, b, b, c, c, d, d, a });
        }
    }
}
