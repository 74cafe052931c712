using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Specialized;
using System.Drawing.Design;

using TorraNor.Drawing.Styles.Design;

namespace TorraNor.Drawing.Styles
{
	/// <summary>
	/// A class that defines how a text string should be rendered.
	/// </summary>
	[Editor(typeof(TextStyleEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(TextStyleConverter))]
	public sealed class TextStyle : BrushStyleParent
	{
		#region Fields

		/// <summary>
		/// The default size of a text string.
		/// </summary>
		public const float DefaultSize = 9;

		/// <summary>
		/// The default horizontal alignment of a text string.
		/// </summary>
		public const StringAlignment DefaultAlignment = StringAlignment.Center;

		/// <summary>
		/// The default vertical alignment of a text string.
		/// </summary>
		public const StringAlignment DefaultLineAlignment = StringAlignment.Center;

		/// <summary>
		/// The default font face name for a text string.
		/// </summary>
		public const string DefaultFaceName = "Tahoma";

		/// <summary>
		/// The default text color.
		/// </summary>
		public static readonly Color DefaultColor = Color.FromKnownColor(KnownColor.Black);

		/// <summary>
		/// An empty text style.  Each property is not set, so a calling method must
		/// test or use a getter for each property.
		/// </summary>
		internal static readonly TextStyle Empty;

		/// <summary>
		/// The alignment section of the data structure.
		/// </summary>
		private static BitVector32.Section alignmentSection;

		/// <summary>
		/// The font style section of the data structure.
		/// </summary>
		private static BitVector32.Section fontStyleSection;

		/// <summary>
		/// The rendering hint section of the data structure.
		/// </summary>
		private static BitVector32.Section renderingHintSection;

		/// <summary>
		/// The flag word section of the data structure.
		/// </summary>
		private static BitVector32.Section setFlagsSection;
		
		/// <summary>
		/// The size of the text.
		/// </summary>
		private float size;

		/// <summary>
		/// The font face.
		/// <para>
		/// A <b>null</b> string means that the instance should use the default font
		/// name, DefaultFaceName.
		/// </para>
		/// <para>
		/// An empty string means that the property is reset.
		/// </para>
		/// </summary>
		private string faceName;
		
		/// <summary>
		/// The left padding.
		/// </summary>
		private float leftPadding;

		/// <summary>
		/// The top padding.
		/// </summary>
		private float topPadding;

		/// <summary>
		/// The right padding.
		/// </summary>
		private float rightPadding;

		/// <summary>
		/// The bottom padding.
		/// </summary>
		private float bottomPadding;

		/// <summary>
		/// The data structure.
		/// </summary>
		BitVector32 data;

		#endregion

		#region Static constructor

		/// <summary>
		/// Static constructor.
		/// </summary>
		static TextStyle()
		{
			Empty = new TextStyle();
			
			alignmentSection = BitVector32.CreateSection(4);
			fontStyleSection = BitVector32.CreateSection(8, alignmentSection);
			renderingHintSection = BitVector32.CreateSection(5, fontStyleSection);
			setFlagsSection = BitVector32.CreateSection((short)Properties.Max, renderingHintSection);
		}
		
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="TextStyle"/> class.
		/// </summary>
		public TextStyle()
		{
			Initialize();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TextStyle"/> class with the
		/// specified foreground color.
		/// </summary>
		/// <param name="color">The foreground color of the text.</param>
		public TextStyle(Color color)
			: base(color)
		{
			Initialize();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TextStyle"/> class with the
		/// specified color and size.
		/// </summary>
		/// <param name="color">The foreground color of the text.</param>
		/// <param name="size">The size of the text.</param>
		public TextStyle(Color color, float size)
			: this(color)
		{
			Size = size;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TextStyle"/> class with the
		/// specified brush style.
		/// </summary>
		/// <param name="brushStyle">The brush style for the text.</param>
		public TextStyle(BrushStyle brushStyle)
			: base(brushStyle)
		{
			Initialize();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TextStyle"/> class with the
		/// specified brush style and size.
		/// </summary>
		/// <param name="brushStyle">The brush style for the text.</param>
		/// <param name="size">The size of the text.</param>
		public TextStyle(BrushStyle brushStyle, float size)
			: this(brushStyle)
		{
			Size = size;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the default color of the brush.
		/// </summary>
		internal override Color BrushDefaultColor
		{
			get
			{
				return DefaultColor;
			}
		}

		/// <summary>
		/// Gets or sets the font face name.
		/// </summary>
		/// <value>The font face name.</value>
		/// <remarks>
		/// <para>
		/// The default font face is defined by DefaultFaceName.
		/// </para>
		/// <para>
		/// If the specified font face name is not found or is an empty string,
		/// the default font face name will be used.
		/// </para>
		/// <para>
		/// The FaceNameIsSet property will return false until a non-empty face
		/// name is set using this property.
		/// </para>
		/// </remarks>
		public string FaceName
		{
			get
			{
				return faceName;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}

				if (faceName == value)
				{
					return;
				}

				faceName = value;
				
				OnChanged(ChangeType.Shape);
			}
		}

		/// <summary>
		/// Determines if the FaceName property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if FaceName should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeFaceName()
		{
			return FaceNameIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether a non-empty string has been set for the
		/// FaceName property.
		/// </summary>
		/// <value>
		/// <b>True</b> if a non-empty string has been set for FaceName;
		/// otherwise, false.
		/// </value>
		public bool FaceNameIsSet
		{
			get
			{
				return faceName != null && faceName != "";
			}
		}
		
		/// <summary>
		/// Reset the FaceName property.
		/// </summary>
		public void ResetFaceName()
		{
			FaceName = "";
		}

		/// <summary>
		/// Gets or sets the size of the text.
		/// </summary>
		/// <value>The size of the text. The default is 9.</value>
		public float Size
		{
			get
			{
				return size;
			}
			set
			{
				bool valueChanged = false;

				if (size != value)
				{
					size = value;
					valueChanged = true;
				}
				SetProperty(Properties.Size, valueChanged);
			}
		}

		/// <summary>
		/// Determines if the Size property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if Size should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeSize()
		{
			return SizeIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the Size property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the Size property has been set; otherwise, false.
		/// </value>
		public bool SizeIsSet
		{
			get
			{
				return IsSet(Properties.Size);
			}
		}
		
		/// <summary>
		/// Reset the Size property.
		/// </summary>
		public void ResetSize()
		{
			Reset(Properties.Size);
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the text.
		/// </summary>
		/// <value>
		/// The horizontal alignment of the text.  The default is
		/// StringAlignment.Center.
		/// </value>
		public StringAlignment Alignment
		{
			get
			{
				return (StringAlignment)data[alignmentSection];
			}
			set
			{
				bool valueChanged = false;

				if (Alignment != value)
				{
					data[alignmentSection] = (int)value;
					valueChanged = true;
				}
				SetProperty(Properties.Alignment, valueChanged);
			}
		}

		/// <summary>
		/// Determines if the Alignment property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if Alignment should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeAlignment()
		{
			return AlignmentIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the Alignment property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the Alignment property has been set; otherwise, false.
		/// </value>
		public bool AlignmentIsSet
		{
			get
			{
				return IsSet(Properties.Alignment);
			}
		}
		
		/// <summary>
		/// Reset the Alignment property.
		/// </summary>
		public void ResetAlignment()
		{
			Reset(Properties.Alignment);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the text is rendered in bold.
		/// </summary>
		/// <value>
		/// <b>True</b> if the text is rendered in bold; otherwise, false.
		/// The default value is false.
		/// </value>
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Bold
		{
			get
			{
				return ((FontStyle & FontStyle.Bold) != 0);
			}
			set
			{
				if (Bold == value)
				{
					return;
				}

				SetFontStyleFlag(FontStyle.Bold, value);
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the text is rendered in italic
		/// font.
		/// </summary>
		/// <value>
		/// <b>True</b> if the text is rendered in italic font; otherwise, false.
		/// The default is false.
		/// </value>
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Italic
		{
			get
			{
				return ((FontStyle & FontStyle.Italic) != 0);
			}
			set
			{
				if (Italic == value)
				{
					return;
				}
				
				SetFontStyleFlag(FontStyle.Italic, value);
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the text is rendered with a
		/// strikeout line.
		/// </summary>
		/// <value>
		/// <b>True</b> if the text is rendered with a strikeout line; otherwise,
		/// false.  The default is false.
		/// </value>
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Strikeout
		{
			get
			{
				return ((FontStyle & FontStyle.Strikeout) != 0);
			}
			set
			{
				if (Strikeout == value)
				{
					return;
				}

				SetFontStyleFlag(FontStyle.Strikeout, value);
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the text is rendered with an
		/// underline.
		/// </summary>
		/// <value>
		/// <b>True</b> if the text is rendered with an underline; otherwise, false.
		/// The default value is false.
		/// </value>
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Underline
		{
			get
			{
				return ((FontStyle & FontStyle.Underline) != 0);
			}
			set
			{
				if (Underline == value)
				{
					return;
				}

				SetFontStyleFlag(FontStyle.Underline, value);
			}
		}

		/// <summary>
		/// Modifies the current FontStyle according to the value of a flag.
		/// </summary>
		/// <param name="flag">The FontStyle flag.</param>
		/// <param name="value">
		/// True if the flag is OR'ed with the current FontStyle;
		/// otherwise, the flag is inverted, ANDed with the current FontStyle, and
		/// assigned to FontStyle.
		/// </param>
		private void SetFontStyleFlag(FontStyle flag, bool value)
		{
			if (value)
			{
				FontStyle |= flag;
			}
			else
			{
				FontStyle &= ~flag;
			}
		}

		/// <summary>
		/// Gets or sets the font style of the text.
		/// </summary>
		/// <value>The font style.  The default value is FontStyle.Regular.</value>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The specified value is not a combination of FontStyle flags.
		/// </exception>
		[DefaultValue(FontStyle.Regular)]
		public FontStyle FontStyle
		{
			get
			{
				return (FontStyle)data[fontStyleSection];
			}
			set
			{
				Check.Argument((int)value >= 0 && (int)value <= 0x0f, "value");
				
				if (value == FontStyle)
				{
					return;
				}

				data[fontStyleSection] = (int)value;
				
				OnChanged(ChangeType.Shape);
			}
		}

		/// <summary>
		/// Gets or sets the left padding.
		/// </summary>
		/// <value>The left padding.</value>
		public float LeftPadding
		{
			get
			{
				return leftPadding;
			}
			set
			{
				bool valueChanged = false;

				if (value < 0)
				{
					value = 0;
				}
				if (leftPadding != value)
				{
					leftPadding = value;
					valueChanged = true;
				}
				SetProperty(Properties.LeftPadding, valueChanged);
			}
		}
		
		/// <summary>
		/// Determines if the LeftPadding property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if LeftPadding should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeLeftPadding()
		{
			return LeftPaddingIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the LeftPadding property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the LeftPadding property has been set; otherwise, false.
		/// </value>
		public bool LeftPaddingIsSet
		{
			get
			{
				return IsSet(Properties.LeftPadding);
			}
		}
		
		/// <summary>
		/// Reset the LeftPadding property.
		/// </summary>
		public void ResetLeftPadding()
		{
			Reset(Properties.LeftPadding);
		}

		/// <summary>
		/// Gets or sets the top padding.
		/// </summary>
		/// <value>The top padding.</value>
		public float TopPadding
		{
			get
			{
				return topPadding;
			}
			set
			{
				bool valueChanged = false;

				if (value < 0)
				{
					value = 0;
				}
				if (topPadding != value)
				{
					topPadding = value;
					valueChanged = true;
				}
				SetProperty(Properties.TopPadding, valueChanged);
			}
		}
		
		/// <summary>
		/// Determines if the TopPadding property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if TopPadding should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeTopPadding()
		{
			return TopPaddingIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the TopPadding property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the TopPadding property has been set; otherwise, false.
		/// </value>
		public bool TopPaddingIsSet
		{
			get
			{
				return IsSet(Properties.TopPadding);
			}
		}
		
		/// <summary>
		/// Reset the TopPadding property.
		/// </summary>
		public void ResetTopPadding()
		{
			Reset(Properties.TopPadding);
		}

		/// <summary>
		/// Gets or sets the right padding.
		/// </summary>
		/// <value>The right padding.</value>
		public float RightPadding
		{
			get
			{
				return rightPadding;
			}
			set
			{
				bool valueChanged = false;

				if (value < 0)
				{
					value = 0;
				}
				if (rightPadding != value)
				{
					rightPadding = value;
					valueChanged = true;
				}
				SetProperty(Properties.RightPadding, valueChanged);
			}
		}
		
		/// <summary>
		/// Determines if the RightPadding property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if RightPadding should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeRightPadding()
		{
			return RightPaddingIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the RightPadding property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the RightPadding property has been set; otherwise, false.
		/// </value>
		public bool RightPaddingIsSet
		{
			get
			{
				return IsSet(Properties.RightPadding);
			}
		}
		
		/// <summary>
		/// Reset the RightPadding property.
		/// </summary>
		public void ResetRightPadding()
		{
			Reset(Properties.RightPadding);
		}

		/// <summary>
		/// Gets or sets the bottom padding.
		/// </summary>
		/// <value>The bottom padding.</value>
		public float BottomPadding
		{
			get
			{
				return bottomPadding;
			}
			set
			{
				bool valueChanged = false;

				if (value < 0)
				{
					value = 0;
				}
				if (bottomPadding != value)
				{
					bottomPadding = value;
					valueChanged = true;
				}
				SetProperty(Properties.BottomPadding, valueChanged);
			}
		}
		
		/// <summary>
		/// Determines if the BottomPadding property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if BottomPadding should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeBottomPadding()
		{
			return BottomPaddingIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the BottomPadding property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the BottomPadding property has been set; otherwise, false.
		/// </value>
		public bool BottomPaddingIsSet
		{
			get
			{
				return IsSet(Properties.BottomPadding);
			}
		}
		
		/// <summary>
		/// Reset the BottomPadding property.
		/// </summary>
		public void ResetBottomPadding()
		{
			Reset(Properties.BottomPadding);
		}

		/// <summary>
		/// Gets/sets the TextRenderingHint.
		/// </summary>
		/// <value>
		/// The TextRenderingHint.  The default is
		/// TextRenderingHint.SystemDefault.
		/// </value>
		public TextRenderingHint RenderingHint
		{
			get
			{
				return (TextRenderingHint)data[renderingHintSection];
			}
			set
			{
				bool valueChanged = false;

				if (RenderingHint != value)
				{
					data[renderingHintSection] = (int)value;
					valueChanged = true;
				}
				SetProperty(Properties.RenderingHint, valueChanged);
			}
		}
		
		/// <summary>
		/// Determines if the RenderingHint property should be persisted by a designer.
		/// </summary>
		/// <returns>
		/// True if RenderingHint should be persisted; otherwise, false.
		/// </returns>
		private bool ShouldSerializeRenderingHint()
		{
			return RenderingHintIsSet;
		}
		
		/// <summary>
		/// Gets a value indicating whether the RenderingHint property has been set.
		/// </summary>
		/// <value>
		/// <b>True</b> if the RenderingHint property has been set; otherwise, false.
		/// </value>
		public bool RenderingHintIsSet
		{
			get
			{
				return IsSet(Properties.RenderingHint);
			}
		}
		
		/// <summary>
		/// Reset the RenderingHint property.
		/// </summary>
		public void ResetRenderingHint()
		{
			Reset(Properties.RenderingHint);
		}

		/// <summary>
		/// Gets a value indicating whether all properties are false.
		/// </summary>
		/// <value>
		/// <b>True</b> if all properties are false; otherwise, false.  This value
		/// is false if the style has any effect on layout or appearance.
		/// </value>
		public override bool IsDefault
		{
			get
			{
				return base.IsDefault
					&& !FaceNameIsSet
					&& !SizeIsSet
					&& !AlignmentIsSet
					&& FontStyle == FontStyle.Regular
					&& !LeftPaddingIsSet
					&& !TopPaddingIsSet
					&& !RightPaddingIsSet
					&& !BottomPaddingIsSet
					&& !RenderingHintIsSet;
			}
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Resets this <see cref="TextStyle"/> to default values.
		/// </summary>
		public override void Reset()
		{
			// Base class.
			base.Reset();
			
			// Reset all properties.
			ResetFaceName();
			ResetSize();
			ResetAlignment();
			FontStyle = FontStyle.Regular;
			ResetLeftPadding();
			ResetTopPadding();
			ResetRightPadding();
			ResetBottomPadding();
			ResetRenderingHint();
		}

		/// <summary>
		/// Copies the appearance properties of this <see cref="TextStyle"/>
		/// instance to another.
		/// </summary>
		public override SubStyle Clone()
		{
			// Create an instance of TextStyle.
			TextStyle clone = new TextStyle();
			
			// Base class.
			if (BrushStyleIsSet)
			{
				clone.BrushStyle = (BrushStyle)BrushStyle.Clone();
			}

			// Copy all properties specific to this object.
			if (FaceNameIsSet)
			{
				clone.FaceName = FaceName;
			}
			if (SizeIsSet)
			{
				clone.Size = Size;
			}
			if (AlignmentIsSet)
			{
				clone.Alignment = Alignment;
			}
			clone.FontStyle = FontStyle;
			if (LeftPaddingIsSet)
			{
				clone.LeftPadding = LeftPadding;
			}
			if (TopPaddingIsSet)
			{
				clone.TopPadding = TopPadding;
			}
			if (RightPaddingIsSet)
			{
				clone.RightPadding = RightPadding;
			}
			if (BottomPaddingIsSet)
			{
				clone.BottomPadding = BottomPadding;
			}
			if (RenderingHintIsSet)
			{
				clone.RenderingHint = RenderingHint;
			}
			
			return clone;
		}
		
		/// <summary>
		/// Returns a value indicating whether this instance and a specified
		/// <see cref="TextStyle"/> are equal.
		/// </summary>
		/// <param name="textStyle">
		/// The <see cref="TextStyle"/> to compare with the current instance.
		/// </param>
		/// <returns>
		/// <b>True</b> if this instance and the specified text style are equal;
		/// otherwise, false.
		/// </returns>
		/// <remarks>
		/// Two text styles are equal if their properties are equal.
		/// </remarks>
		public bool Equivalent(TextStyle textStyle)
		{
			if (textStyle == null)
			{
				return false;
			}

			// Test base class members.
			if (!base.Equivalent(textStyle))
			{
				return false;
			}

			// Test specific members.
			if (FaceNameIsSet != textStyle.FaceNameIsSet)
			{
				return false;
			}
			if (FaceNameIsSet && FaceName != textStyle.FaceName)
			{
				return false;
			}
			if (SizeIsSet != textStyle.SizeIsSet)
			{
				return false;
			}
			if (SizeIsSet && Size != textStyle.Size)
			{
				return false;
			}
			if (AlignmentIsSet != textStyle.AlignmentIsSet)
			{
				return false;
			}
			if (AlignmentIsSet && Alignment != textStyle.Alignment)
			{
				return false;
			}
			if (FontStyle != textStyle.FontStyle)
			{
				return false;
			}
			if (LeftPaddingIsSet != textStyle.LeftPaddingIsSet)
			{
				return false;
			}
			if (LeftPaddingIsSet && LeftPadding != textStyle.LeftPadding)
			{
				return false;
			}
			if (TopPaddingIsSet != textStyle.TopPaddingIsSet)
			{
				return false;
			}
			if (TopPaddingIsSet && TopPadding != textStyle.TopPadding)
			{
				return false;
			}
			if (RightPaddingIsSet != textStyle.RightPaddingIsSet)
			{
				return false;
			}
			if (RightPaddingIsSet && RightPadding != textStyle.RightPadding)
			{
				return false;
			}
			if (BottomPaddingIsSet != textStyle.BottomPaddingIsSet)
			{
				return false;
			}
			if (BottomPaddingIsSet && BottomPadding != textStyle.BottomPadding)
			{
				return false;
			}
			if (RenderingHintIsSet != textStyle.RenderingHintIsSet)
			{
				return false;
			}
			if (RenderingHintIsSet && RenderingHint != textStyle.RenderingHint)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Creates a text style whose property flags are the union of the
		/// property flags of the specified text style and this instance.
		/// </summary>
		/// <param name="s">The other text style.</param>
		/// <returns>
		/// A text style that has the union of all properties
		/// from <b>s</b> and this instance.
		/// </returns>
		/// <remarks>
		/// This method does not perform a deep copy.  References to brushes and
		/// other objects are copied by reference.
		/// </remarks>
		public TextStyle Union(TextStyle s)
		{
			TextStyle result = new TextStyle();
			
			// Base class.
			Union(s, result);

			// Copy all properties specific to this object.
			if (FaceNameIsSet)
			{
				result.FaceName = FaceName;
			}
			else if (s.FaceNameIsSet)
			{
				result.FaceName = s.FaceName;
			}
			if (SizeIsSet)
			{
				result.Size = Size;
			}
			else if (s.SizeIsSet)
			{
				result.Size = s.Size;
			}
			if (AlignmentIsSet)
			{
				result.Alignment = Alignment;
			}
			else if (s.AlignmentIsSet)
			{
				result.Alignment = s.Alignment;
			}
			result.Bold = s.Bold || Bold;
			result.Italic = s.Italic || Italic;
			result.Strikeout = s.Strikeout || Strikeout;
			result.Underline = s.Underline || Underline;
			if (LeftPaddingIsSet)
			{
				result.LeftPadding = LeftPadding;
			}
			else if (s.LeftPaddingIsSet)
			{
				result.LeftPadding = s.LeftPadding;
			}
			if (TopPaddingIsSet)
			{
				result.TopPadding = TopPadding;
			}
			else if (s.TopPaddingIsSet)
			{
				result.TopPadding = s.TopPadding;
			}
			if (RightPaddingIsSet)
			{
				result.RightPadding = RightPadding;
			}
			else if (s.RightPaddingIsSet)
			{
				result.RightPadding = s.RightPadding;
			}
			if (BottomPaddingIsSet)
			{
				result.BottomPadding = BottomPadding;
			}
			else if (s.BottomPaddingIsSet)
			{
				result.BottomPadding = s.BottomPadding;
			}
			if (RenderingHintIsSet)
			{
				result.RenderingHint = RenderingHint;
			}
			else if (s.RenderingHintIsSet)
			{
				result.RenderingHint = s.RenderingHint;
			}
			
			return result;
		}
		
		/// <summary>
		/// Intersects this <see cref="TextStyle"/> with another.
		/// </summary>
		/// <param name="subStyle">
		/// A style with which to intersect this style.
		/// </param>
		/// <remarks>
		/// This method only modifies flag values.  This style is converted to
		/// the greatest lower bound of this instance and the specified
		/// <see cref="TextStyle"/>.
		/// </remarks>
		protected internal override void Intersect(SubStyle subStyle)
		{
			base.Intersect(subStyle);

			TextStyle textStyle = (TextStyle)subStyle;
			
			if (!FaceNameIsSet || !textStyle.FaceNameIsSet || FaceName != textStyle.FaceName)
			{
				ResetFaceName();
			}
			if (!SizeIsSet || !textStyle.SizeIsSet || Size != textStyle.Size)
			{
				ResetSize();
			}
			if (!AlignmentIsSet || !textStyle.AlignmentIsSet || Alignment != textStyle.Alignment)
			{
				ResetAlignment();
			}
			Bold &= textStyle.Bold;
			Italic &= textStyle.Italic;
			Strikeout &= textStyle.Strikeout;
			Underline &= textStyle.Underline;
			if (!LeftPaddingIsSet || !textStyle.LeftPaddingIsSet || LeftPadding != textStyle.LeftPadding)
			{
				ResetLeftPadding();
			}
			if (!TopPaddingIsSet || !textStyle.TopPaddingIsSet || TopPadding != textStyle.TopPadding)
			{
				ResetTopPadding();
			}
			if (!RightPaddingIsSet || !textStyle.RightPaddingIsSet || RightPadding != textStyle.RightPadding)
			{
				ResetRightPadding();
			}
			if (!BottomPaddingIsSet || !textStyle.BottomPaddingIsSet || BottomPadding != textStyle.BottomPadding)
			{
				ResetBottomPadding();
			}
			if (!RenderingHintIsSet || !textStyle.RenderingHintIsSet || RenderingHint != textStyle.RenderingHint)
			{
				ResetRenderingHint();
			}
		}

		/// <summary>
		/// Modifies the TextRenderingHint property of a given <b>Graphics</b>.
		/// </summary>
		/// <param name="g">A <b>Graphics</b> instance to modify.</param>
		public void ModifyGraphics(Graphics g)
		{
			if (g != null)
			{
				if (RenderingHintIsSet)
				{
					g.TextRenderingHint = RenderingHint;
				}
			}
		}

		/// <summary>
		/// Measures the bounds of a string using the specified graphics, font,
		/// and bounding rectangle.
		/// </summary>
		internal RectangleF GetTextBounds(Graphics g, string s, Font font,
			RectangleF r)
		{
			// Use alignments determined by the text style.
			StringAlignment stringAlignment = GetDisplayAlignment();
			StringAlignment stringLineAlignment = TextStyle.DefaultLineAlignment;
			
			// Get the padded bounds.
			RectangleF bounds = GetPaddedBounds(r);
			
			// Measure string.
			RectangleF measuredBounds;
			using (StringFormat sf = (StringFormat)StringFormat.GenericDefault.Clone())
			{
				sf.Alignment = stringAlignment;
				sf.LineAlignment = stringLineAlignment;
				SizeF size = g.MeasureString(s, font, bounds.Size, sf);
				
				float left, right, top, bottom;

				// Set the left and right edges.
				switch (stringAlignment)
				{
					case StringAlignment.Near:
						left = bounds.X;
						right = bounds.X + size.Width;
						break;
						
					case StringAlignment.Center:
						float center = bounds.Left + bounds.Width / 2;
						left = center - size.Width / 2;
						right = left + size.Width;
						break;
						
					default: // StringAlignment.Far
						left = bounds.Right - size.Width;
						right = bounds.Right;
						break;
				}
				
				// Set the top and bottom edges.
				switch (stringLineAlignment)
				{
					case StringAlignment.Near:
						top = bounds.Y;
						bottom = bounds.Y + size.Height;
						break;
						
					case StringAlignment.Center:
						float center = bounds.Top + bounds.Height / 2;
						top = center - size.Height / 2;
						bottom = top + size.Height;
						break;
						
					default: // StringAlignment.Far
						top = bounds.Top - size.Height;
						bottom = bounds.Bottom;
						break;
				}
				
				// Create the measured bounds for the text.
				measuredBounds = RectangleF.FromLTRB(left, top, right, bottom);
			}
			
			return measuredBounds;
		}
		
		/// <summary>
		/// Draws a string using the specified graphics, font, brush, and bounding
		/// rectangle.
		/// </summary>
		internal void DrawString(Graphics g, string s, Font font, Brush brush, RectangleF r)
		{
			// Use alignments determined by the text style.
			StringAlignment stringAlignment = GetDisplayAlignment();
			StringAlignment stringLineAlignment = TextStyle.DefaultLineAlignment;

			// Get the padded bounds.
			RectangleF bounds = GetPaddedBounds(r);

			// Draw the text.
			try
			{
				using (StringFormat sf = (StringFormat)StringFormat.GenericDefault.Clone())
				{
					sf.Alignment = stringAlignment;
					sf.LineAlignment = stringLineAlignment;
					g.DrawString(s, font, brush, bounds, sf);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Gets the horizontal alignment that should be displayed.
		/// </summary>
		/// <returns>The alignment that should be displayed.</returns>
		private StringAlignment GetDisplayAlignment()
		{
			if (AlignmentIsSet)
			{
				return Alignment;
			}
			else
			{
				// No alignment is set, so return the default.
				return TextStyle.DefaultAlignment;
			}
		}

		/// <summary>
		/// Takes a bounding rectangle, adjusts it with padding, and returns the
		/// padded rectangle.
		/// </summary>
		/// <param name="r">
		/// An unpadded bounding box where the text should be drawn.
		/// </param>
		/// <returns>The padded bounding box where the text should be drawn.</returns>
		private RectangleF GetPaddedBounds(RectangleF r)
		{
			// Apply padding to the bounding box.
			float left = r.Left;
			float top = r.Top;	
			float right = r.Right;
			float bottom = r.Bottom;
			
			if (LeftPaddingIsSet)
			{
				left += LeftPadding;
			}
			if (TopPaddingIsSet)
			{
				top += TopPadding;
			}
			if (RightPaddingIsSet)
			{
				right -= RightPadding;
			}
			if (BottomPaddingIsSet)
			{
				bottom -= BottomPadding;
			}
			
			// If the horizontal padding would result in a negative-width
			// rectangle, then adjust the left and right values individually so 
			// we don't end up with an inverted rectangle.
			if (left > right)
			{
				ClampEdges(ref left, ref right, r.Left, r.Right);
			}

			// If the vertical padding would result in a negative-height
			// rectangle, then adjust the top and bottom values individually so 
			// we don't end up with an inverted rectangle.
			if (top > bottom)
			{
				ClampEdges(ref top, ref bottom, r.Top, r.Bottom);
			}
			
			return RectangleF.FromLTRB(left, top, right, bottom);
		}
		
		/// <summary>
		/// Clamps two adjacent edges to a common point when they cross each other.
		/// </summary>
		/// <param name="e1">The first edge.</param>
		/// <param name="e2">The second edge.</param>
		/// <param name="original1">The first edge before padding.</param>
		/// <param name="original2">The second edge before padding.</param>
		private static void ClampEdges(ref float e1, ref float e2,
			float original1, float original2)
		{
			// The distances between the original edges and their padded locations.
			float d1 = e1 - original1;
			float d2 = original2 - e2;

			// The amount of padding represented as a fraction of the bounding
			// rectangle.
			float f = d1 / (d1 + d2);

			// The location where the edges cross.
			float mid = original1 + (original2 - original1) * f;

			// Clamp the edges to their midpoint.
			e1 = mid;
			e2 = mid;
		}

		/// <summary>
		/// Converts the style into a Font structure.
		/// </summary>
		public Font ToFont()
		{
			// Get the size.
			float size;
			if (SizeIsSet)
			{
				size = this.size;
			}
			else
			{
				size = DefaultSize;
			}

			// Get the face name.
			string faceName = DefaultFaceName;
			if (this.faceName != null && this.faceName != "")
			{
				faceName = this.faceName;
			}
			
			// Create the font.
			try
			{
				using (FontFamily family = new FontFamily(faceName))
				{
					FontStyle fontStyle = FontStyle;
					
					// Try the current style.
					if (family.IsStyleAvailable(fontStyle))
					{
						return new Font(family, size, fontStyle);
					}
						
					// Try adding italics.
					if (!Italic)
					{
						fontStyle |= FontStyle.Italic;
					}
					if (family.IsStyleAvailable(fontStyle))
					{
						return new Font(family, size, fontStyle);
					}

					// Try adding bold.
					if (!Bold)
					{
						fontStyle = FontStyle | FontStyle.Bold;
					}
					if (family.IsStyleAvailable(fontStyle))
					{
						return new Font(family, size, fontStyle);
					}
					
					// Try no bold and no italic.
					fontStyle = FontStyle & ~(FontStyle.Bold | FontStyle.Italic);
					if (family.IsStyleAvailable(fontStyle))
					{
						return new Font(family, size, fontStyle);
					}
						
					// Try regular.
					if (family.IsStyleAvailable(FontStyle.Regular))
					{
						return new Font(family, size, FontStyle.Regular);
					}
						
					// Default to sans serif regular if nothing else worked.
					return new Font(FontFamily.GenericSansSerif, size);
				}
			}
			catch
			{
				return new Font(FontFamily.GenericSansSerif, size);
			}
		}

		/// <summary>
		/// Converts the style into a Brush structure.
		/// </summary>
		public Brush ToBrush(RectangleF r)
		{
			return ToBrush(null, r);
		}

		/// <summary>
		/// Converts the style into a Brush structure.
		/// </summary>
		/// <param name="context">A DrawContext.</param>
		internal Brush ToBrush(DrawContext context)
		{
			return ToBrush(context, Rectangle.Empty);
		}

		/// <summary>
		/// Converts the style into a Brush structure.
		/// </summary>
		/// <param name="r">A bounding box for a fill gradient.</param>
		/// <param name="context">A DrawContext.</param>
		private Brush ToBrush(DrawContext context, RectangleF r)
		{
			// Text color.
			if (BrushStyleIsSet)
			{
				SolidBrushStyle solidBrushStyle = BrushStyle as SolidBrushStyle;
				if (solidBrushStyle != null)
				{
					if (solidBrushStyle.ColorIsSet)
					{
						return solidBrushStyle.ToBrush();
					}
					else
					{
						return new SolidBrush(Color.FromArgb(
							solidBrushStyle.Alpha,
							DefaultColor));
					}
				}
				else if (context == null)
				{
					return BrushStyle.ToBrush(r);
				}
				else
				{
					return BrushStyle.ToBrush(context);
				}
			}
			else
			{
				return new SolidBrush(DefaultColor);
			}
		}
		
		/// <summary>
		/// Scales this sub style's coordinates by a given amount.
		/// </summary>
		/// <param name="scaling">
		/// A <see cref="Scaling"/> structure that specifies the amount of
		/// horizontal and vertical scaling to use.
		/// </param>
		protected internal override void ScaleCoordinates(Scaling scaling)
		{
			if (LeftPaddingIsSet)
			{
				LeftPadding *= scaling.X;
			}
			if (TopPaddingIsSet)
			{
				TopPadding *= scaling.Y;
			}
			if (RightPaddingIsSet)
			{
				RightPadding *= scaling.X;
			}
			if (BottomPaddingIsSet)
			{
				BottomPadding *= scaling.Y;
			}
		}
		
		/// <summary>
		/// Sets the indicated property flag, then notifies any synchronization
		/// objects that the appearance or layout of the object has changed.
		/// </summary>
		/// <param name="property">The property flag to set.</param>
		/// <param name="valueChanged">
		/// True if the value of the property has changed; otherwise, false.
		/// </param>
		private void SetProperty(Properties property, bool valueChanged)
		{
			// Set the property flag.
			if ((SetFlags & property) == 0)
			{
				SetFlags |= property;
				valueChanged = true;
			}

			// Notify the synchronization object that this object has changed,
			// either because the value changed or because the flag for this
			// property was newly set.
			if (valueChanged)
			{
				PropertyChanged(property);
			}
		}

		/// <summary>
		/// Resets the indicated property flag and notifies any
		/// synchronization objects that the appearance or layout has changed.
		/// </summary>
		/// <param name="property">The property flag to reset.</param>
		private void Reset(Properties property)
		{
			if ((SetFlags & property) != 0)
			{
				// Reset the flag.
				SetFlags &= ~property;

				// Notify the synchronization object.
				PropertyChanged(property);
			}
		}

		/// <summary>
		/// Notifies any synchronization object that the appearance or
		/// layout of this <see cref="TextStyle"/> has changed.
		/// </summary>
		private void PropertyChanged(Properties property)
		{
			// Determine what kind of change this is.
			switch (property)
			{
				case Properties.Size:
				case Properties.Alignment:
				case Properties.LeftPadding:
				case Properties.TopPadding:
				case Properties.RightPadding:
				case Properties.BottomPadding:
				case Properties.RenderingHint:
					OnChanged(ChangeType.Shape);
					break;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the specified property flag is set.
		/// </summary>
		/// <param name="property">The property flag to test.</param>
		/// <returns>
		/// <b>True</b> if the property flag is set; otherwise, false.
		/// </returns>
		private bool IsSet(Properties property)
		{
			return (SetFlags & property) != 0;
		}

		/// <summary>
		/// Gets or sets the flags that indicate whether properties have been set.
		/// </summary>
		/// <value>
		/// The flags that indicate whether properties have been set.
		/// </value>
		private Properties SetFlags
		{
			get
			{
				return (Properties)data[setFlagsSection];
			}
			set
			{
				data[setFlagsSection] = (int)value;
			}
		}
		
		#endregion

		#region Private enumeration

		/// <summary>
		/// Denotes a property.
		/// </summary>
		[Flags]
		private enum Properties
		{
			None			= 0,
			Size			= 1 << 0,
			Alignment		= 1 << 1,
			LeftPadding		= 1 << 2,
			TopPadding		= 1 << 3,
			RightPadding	= 1 << 4,
			BottomPadding	= 1 << 5,
			RenderingHint	= 1 << 6,
			Max				= 1 << 6
		}
		
		#endregion
	}
}
