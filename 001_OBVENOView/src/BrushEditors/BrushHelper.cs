/*
 * Extension methods that turn a WPF brush into a XAML string and back, and compare two brushes by
 * value. DeserializeBrush parses the string into an XmlDocument and first walks every object node
 * to reject any non-Freezable type. Only then does XamlReader build the brush. IsEqual checks
 * solid, linear and radial brushes field by field, including their gradient stops.
 */
namespace OBVENO.View.BrushEditors
{
	using System;
	using System.Text;
	using System.Windows;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Xml;

	public static class BrushHelper
	{
		public static string Serialize(this Brush brush)
		{
			if (brush == null)
			{
				return null;
			}

			// Create a settings instance and specify ConformanceLevel.Fragment.
			XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment };
			StringBuilder builder = new StringBuilder();

			// Expression mode writes bindings and other markup extensions as expressions rather
			// than their current values.
			using (XmlWriter writer = XmlWriter.Create(builder, settings))
			{
				XamlDesignerSerializationManager serializationManager = new XamlDesignerSerializationManager(writer) { XamlWriterMode = XamlWriterMode.Expression };

				// Serialize the node.
				XamlWriter.Save(brush, serializationManager);
			}

			// The builder is read only after the using block, once the writer has been disposed
			// and flushed.
			return builder.ToString();
		}

		public static Brush DeserializeBrush(this string data)
		{
			if (data == null)
			{
				return null;
			}

			XmlDocument document = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities named in the
			// string.
			document.XmlResolver = null;
			document.LoadXml(data);
			// The type check runs before XamlReader.Load, so no object is built from data naming a
			// non-Freezable type.
			EnsureFreezableObjects(document);
			return (Brush)XamlReader.Load(new XmlNodeReader(document));
		}

		/// <summary>
		/// Throws XamlParseException at the first object node whose type cannot be resolved or does
		/// not derive from Freezable. Brushes, gradient stop collections and gradient stops pass
		/// this check, while a control element stops the load.
		/// </summary>
		private static void EnsureFreezableObjects(XmlDocument document)
		{
			using (System.Xaml.XamlXmlReader reader = new System.Xaml.XamlXmlReader(new XmlNodeReader(document), XamlReader.GetWpfSchemaContext()))
			{
				while (reader.Read())
				{
					if (reader.NodeType != System.Xaml.XamlNodeType.StartObject)
					{
						continue;
					}

					Type type = reader.Type == null ? null : reader.Type.UnderlyingType;
					if (type == null || !typeof(Freezable).IsAssignableFrom(type))
					{
						throw new XamlParseException("Unexpected object type in brush data: " + (reader.Type == null ? string.Empty : reader.Type.Name));
					}
				}
			}
		}

		/// <summary>
		/// Two nulls are equal and a single null is not, and runtime types must match. Any type
		/// other than the three handled here, such as an image brush, returns false even for the
		/// same instance.
		/// </summary>
		public static bool IsEqual(this Brush brush1, Brush brush2)
		{
			if (brush1 == null && brush2 == null)
			{
				return true;
			}

			if (brush1 == null || brush2 == null)
			{
				return false;
			}

			if (brush1.GetType() != brush2.GetType())
			{
				return false;
			}

			if (brush1 is SolidColorBrush)
			{
				SolidColorBrush solid1 = (SolidColorBrush)brush1;
				SolidColorBrush solid2 = (SolidColorBrush)brush2;
				// Doubles must differ by less than Double.Epsilon, so in practice only identical
				// values match: 0.5 against 0.5000001 is unequal.
				return solid1.Color == solid2.Color && Math.Abs(solid1.Opacity - solid2.Opacity) < Double.Epsilon;
			}

			if (brush1 is LinearGradientBrush)
			{
				LinearGradientBrush linear1 = (LinearGradientBrush)brush1;
				LinearGradientBrush linear2 = (LinearGradientBrush)brush2;
				bool equal = linear1.ColorInterpolationMode == linear2.ColorInterpolationMode
					&& linear1.EndPoint == linear2.EndPoint
					&& linear1.MappingMode == linear2.MappingMode
					&& Math.Abs(linear1.Opacity - linear2.Opacity) < Double.Epsilon
					&& linear1.StartPoint == linear2.StartPoint
					&& linear1.SpreadMethod == linear2.SpreadMethod
					&& linear1.GradientStops.Count == linear2.GradientStops.Count;

				if (!equal || linear1.GradientStops.Count != linear2.GradientStops.Count)
				{
					return equal;
				}

				// Stops are compared by index, so the same stops in another order count as
				// unequal.
				for (int i = 0; i < linear1.GradientStops.Count; i++)
				{
					equal = linear1.GradientStops[i].Color == linear2.GradientStops[i].Color
							&& Math.Abs(linear1.GradientStops[i].Offset - linear2.GradientStops[i].Offset) < Double.Epsilon;
					if (!equal)
					{
						return false;
					}
				}

				return true;
			}

			if (brush1 is RadialGradientBrush)
			{
				RadialGradientBrush linear1 = (RadialGradientBrush)brush1;
				RadialGradientBrush linear2 = (RadialGradientBrush)brush2;
				bool equal = linear1.ColorInterpolationMode == linear2.ColorInterpolationMode
					&& linear1.GradientOrigin == linear2.GradientOrigin
					&& linear1.Center == linear2.Center
					&& linear1.MappingMode == linear2.MappingMode
					&& Math.Abs(linear1.Opacity - linear2.Opacity) < Double.Epsilon
					&& Math.Abs(linear1.RadiusX - linear2.RadiusX) < Double.Epsilon
					&& Math.Abs(linear1.RadiusY - linear2.RadiusY) < Double.Epsilon
					&& linear1.SpreadMethod == linear2.SpreadMethod
					&& linear1.GradientStops.Count == linear2.GradientStops.Count;

				if (!equal || linear1.GradientStops.Count != linear2.GradientStops.Count)
				{
					return equal;
				}

				for (int i = 0; i < linear1.GradientStops.Count; i++)
				{
					equal = linear1.GradientStops[i].Color == linear2.GradientStops[i].Color
							&& Math.Abs(linear1.GradientStops[i].Offset - linear2.GradientStops[i].Offset) < Double.Epsilon;
					if (!equal)
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}
	}
}
