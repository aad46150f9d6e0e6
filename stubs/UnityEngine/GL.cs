// Stands in for the Unity engine: the GL calls that the scripts make. Nothing is rasterised; the
// vertices of the current frame are kept, transformed by the current matrix.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		internal static readonly List<Vector3> vertices = new List<Vector3>();
		private static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
		private static Matrix4x4 matrix = Matrix4x4.identity;

		/// <summary>
		/// The vertices drawn in this frame.
		/// </summary>
		public static IList<Vector3> Vertices { get { return vertices; } }

		public static void Viewport(Rect pixelRect) { }
		public static void PushMatrix() { stack.Push(matrix); }
		public static void PopMatrix() { matrix = stack.Pop(); }
		public static void LoadOrtho() { matrix = Matrix4x4.identity; }
		public static void MultMatrix(Matrix4x4 m) { matrix = matrix * m; }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord(Vector3 v) { }
		public static void TexCoord2(float x, float y) { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { vertices.Add(matrix.MultiplyPoint3x4(v)); }
		public static void Vertex3(float x, float y, float z) { Vertex(new Vector3(x, y, z)); }
	}
}
