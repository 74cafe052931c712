/*
 * Checks the value types for geometry: Vector rotation, angle, length and shear, FMatrix
 * composition and inversion, ScalingTranslation between rectangles, and Transformation.Multiply.
 * Vector results are compared within 0.001 by Near, because rotations leave rounding error.
 */
using System;
using System.Drawing;
using Xunit;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Tests
{
	public class GeometryTests
	{
		static void Near(Vector expected, Vector actual)
		{
			Assert.True((expected - actual).Length < 0.001, "expected " + expected + ", was " + actual);
		}

		[Fact]
		public void VectorRotatesClockwiseAboutACentre()
		{
			// Rotating by 90 degrees takes (1, 0) to (0, 1), which is clockwise on a y-down
			// screen.
			Near(new Vector(0, 1), new Vector(1, 0).Rotate(90));
			// About the centre (10, 10), the offset (2, 0) turns to (0, 2), giving (10, 12).
			Near(new Vector(10, 12), new Vector(12, 10).Rotate(90, new Vector(10, 10)));
			Assert.Equal(90, new Vector(0, 5).DegreeAngle, 3);
			// DegreeAngle lies in 0 to 360, so a downward vector gives 270 rather than -90.
			Assert.Equal(270, new Vector(0, -5).DegreeAngle, 3);
		}

		[Fact]
		public void VectorLengthSetterKeepsDirection()
		{
			Vector v = new Vector(3, 4);
			Assert.Equal(5, v.Length, 5);
			v.Length = 10;
			// Length 5 stretched to 10 keeps the direction (0.6, 0.8), giving (6, 8).
			Near(new Vector(6, 8), v);
			Assert.Equal(0, new Vector(2, 0).Dot(new Vector(2, 0).Perpendicular), 5);
		}

		[Fact]
		public void VectorShearIsMeasuredAgainstTheXBasis()
		{
			Vector xBasis = new Vector(1, 0);
			Assert.Equal(0, new Vector(0, 1).GetShear(xBasis), 5);
			// The shear is the x part per unit of y against the x basis: 0.5 here.
			Assert.Equal(0.5f, new Vector(0.5f, 1).GetShear(xBasis), 5);
			// Taken as a y axis, a sheared basis keeps its shear when the frame is rotated.
			Vector rotatedX = xBasis.Rotate(30);
			Assert.Equal(0.5f, new Vector(0.5f, 1).Rotate(30).GetShear(rotatedX), 4);
		}

		[Fact]
		public void MatrixInverseUndoesRotationScaleAndShear()
		{
			FMatrix m = FMatrix.Identity.Scale(2, 3).Shear(0.5f, 0).Rotate(40).Translate(7, -3);
			Vector p = new Vector(5, 9);
			Near(p, m.Inverse.TransformPoint(m.TransformPoint(p)));
			// (11, 8) is (1, -2) from the centre; a clockwise turn of 90 degrees gives (2, 1), and
			// adding the centre back gives (12, 11).
			Near(new Vector(12, 11), new FMatrix(90, new Vector(10, 10)).TransformPoint(new Vector(11, 8)));
		}

		[Fact]
		public void ShearMatrixMovesPointsAlongXInProportionToY()
		{
			FMatrix shear = new FMatrix(0.5f, 0, new Vector(0, 10));
			// The point is 10 below the reference, so x moves by 0.5 × 10 = 5. Points on the
			// reference row stay put.
			Near(new Vector(5, 20), shear.TransformPoint(new Vector(0, 20)));
			Near(new Vector(3, 10), shear.TransformPoint(new Vector(3, 10)));
		}

		[Fact]
		public void ScalingTranslationMapsOneRectangleOntoAnother()
		{
			RectangleF from = new RectangleF(10, 20, 100, 50);
			RectangleF to = new RectangleF(-5, 0, 200, 25);
			ScalingTranslation st = new ScalingTranslation(from, to);
			Near(new Vector(-5, 0), st.TransformPoint(new Vector(10, 20)));
			// The scale is 2 in x and 0.5 in y: (110, 70) maps to ((110 − 10) × 2 − 5, (70 − 20) ×
			// 0.5) = (195, 25).
			Near(new Vector(195, 25), st.TransformPoint(new Vector(110, 70)));
			Assert.Equal(to, new FMatrix(st).TransformRectangle(from));
		}

		[Fact]
		public void TransformationMultiplyKeepsTheMatrixProduct()
		{
			Transformation t = Transformation.Identity;
			t.Rotation = 30;
			t.Offset = new Vector(4, 5);
			Vector reference = new Vector(10, 10);
			FMatrix before = t.GetMatrix(reference);
			FMatrix op = FMatrix.Identity.Scale(2, 1).Shear(0.25f, 0);
			t.Multiply(op, reference);
			Vector p = new Vector(3, 17);
			// After Multiply, the transformation's matrix must equal the product of the old matrix
			// and the operation.
			Near((before * op).TransformPoint(p), t.GetMatrix(reference).TransformPoint(p));
		}
	}
}
