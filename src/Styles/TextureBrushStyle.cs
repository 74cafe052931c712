/*
 * Describes a brush that fills with a texture image and records which of its image, wrap mode and
 * opacity were explicitly set, so that Clone, Union, Intersect and Equivalent work only on the set
 * parts. When opacity is not 1, DisplayImage redraws the image through a color matrix into a
 * cached bitmap, and ImageChanged throws that cache away whenever the image or opacity changes.
 * ToBrush turns the current state into a GDI+ TextureBrush. If no image is set, the embedded
 * default image is used instead.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using TorraNor.Drawing.Styles.Design;

namespace TorraNor.Drawing.Styles {
  [TypeConverter(typeof(TextureBrushStyleConverter))]	
  public sealed class TextureBrushStyle : BrushStyle {
    private const WrapMode DefaultWrapMode = WrapMode.Tile;
    public static readonly Image DefaultImage;
    /// <summary>
    /// Loads the embedded default bitmap once per type. If loading fails, DefaultImage stays null
    /// and the stream is closed. On success the stream is left open, because a GDI+ Bitmap built
    /// from a stream needs that stream for its lifetime.
    /// </summary>
    static TextureBrushStyle() {
      DefaultImage = null;
      string imageResource = "TorraNor.Drawing.DefaultImage.bmp";
      System.IO.Stream textureStream = null;
      try {
	textureStream = typeof(TextureBrushStyle).Assembly.GetManifestResourceStream(imageResource);
	DefaultImage = new Bitmap(textureStream);
      } catch {
	if (textureStream != null) {
	  textureStream.Close();
	}
      }
    }
    public TextureBrushStyle() {
      wrapMode = DefaultWrapMode;
      // The field still holds the default Tile value, but marking it unset keeps WrapModeIsSet
      // false until the setter is called.
      wrapModeSet = false;
      opacity = 1.0f;
    }
    public TextureBrushStyle(Image image) : this() {
      Image = image;
    }
    public TextureBrushStyle(Image image, WrapMode wrapMode) : this(image) {
      WrapMode = wrapMode;
    }
    public TextureBrushStyle(Image image, float opacity) : this(image) {
      Opacity = opacity;
    }
    public TextureBrushStyle(Image image, WrapMode wrapMode, float opacity) : this(image, wrapMode) {
      Opacity = opacity;
    }
    // Destructability methods.... very important to operate correctly
    public override void Dispose() {
      if (displayBitmap != null) {
	displayBitmap.Dispose();
	displayBitmap = null;
      }
      image = null;
      base.Dispose();
    }
    // Opacity property and methods.
    public override float Opacity { 
      get { 
	return opacity; 
      } 
      set { 
	// The exact float comparison returns early so that an unchanged value does not discard the
	// cached bitmap.
	if (opacity == value) {
	  return;
	}
	opacity = value;
	ImageChanged();
	OnChanged(ChangeType.Display);
      }
    }
    public override bool OpacityIsSet {
      get {
	// There is no separate flag, so setting opacity to exactly 1.0 counts as unset.
	return opacity != 1.0f;
      }
    }
    /// <summary>
    /// Found by reflection under the designer's ShouldSerialize naming convention, so that only set
    /// values are written out.
    /// </summary>
    bool ShouldSerializeOpacity() {
      return OpacityIsSet;
    }
    public override void ResetOpacity() {
      Opacity = 1.0f;
    }
    // Image property and methods.
    public Image Image {
      get {
	return image;
      }
      set {
	// This is a reference comparison, so assigning the same Image object again does nothing.
	if (value != image) {
	  image = value;
	  ImageChanged();
	  OnChanged(ChangeType.Display);
	}
      }
    }

    private bool ShouldSerializeImage() {
      return ImageIsSet;
    }
    public bool ImageIsSet {
      get {
	return image != null;
      }
    }
    public void ResetImage() {
      Image = null;
    }
    // WrapMode property and methods
    public WrapMode WrapMode {
      get {
	return wrapMode;
      }
      set {
	// Assigning the value already stored still marks it as set and raises a change, since being
	// set affects serialization and merging.
	bool needsUpdate = false;
	if (value != wrapMode) {
	  wrapMode = value;
	  needsUpdate = true;
	}
	if (!wrapModeSet) {
	  wrapModeSet = true;
	  needsUpdate = true;
	}
	if (needsUpdate) {
	  OnChanged(ChangeType.Display);
	}
      }
    }
    private bool ShouldSerializeWrapMode() {
      return WrapModeIsSet;
    }
    public bool WrapModeIsSet {
      get {
	return wrapModeSet;
      }
    }
    public void ResetWrapMode() {
      wrapModeSet = false;
      // Do not reset wrapMode, as we'll thus preserve the last one set.
    }

    // IsDefault property and associated methods.
    public override bool IsDefault {
      get {
	return
	  !ImageIsSet &&
	  !WrapModeIsSet &&
		!OpacityIsSet;
      }
    }
    // PenType property and associated methods.
    protected internal override PenType PenType {
      get {
	return PenType.TextureFill;
      }
    }
    /// <summary>
    /// Must run before anything that changes the image or opacity is read again, so the next
    /// DisplayImage call rebuilds the faded bitmap.
    /// </summary>
    private void ImageChanged() {
      if (displayBitmap != null) {
	displayBitmap.Dispose();
	displayBitmap = null;
      }
    }
    private Image DisplayImage {
      get {
	Image displayImage = image;
	if (image == null) {
	  displayImage = DefaultImage;
	}
	if (opacity  == 1.0f) {
	  return displayImage;
	}
	// Matrix33 scales alpha: at opacity 0.5 a pixel with alpha 255 is drawn with alpha of about
	// 128. The result is kept until ImageChanged disposes it.
	if (displayBitmap == null) {
	  ColorMatrix colorMatrix = new ColorMatrix();
	  colorMatrix.Matrix33 = opacity;
	  using (ImageAttributes imageAttributes = new ImageAttributes()) {
	    imageAttributes.SetColorMatrix(colorMatrix);
	    Rectangle rectangle =
	      new Rectangle(0, 0, displayImage.Width, displayImage.Height);
	    displayBitmap = new Bitmap(displayImage.Width, displayImage.Height, PixelFormat.Format32bppPArgb);
	    using (Graphics gOffscreen = Graphics.FromImage(displayBitmap)) {
	      gOffscreen.DrawImage(displayImage, rectangle, 0, 0, rectangle.Width, rectangle.Height, 
				   GraphicsUnit.Pixel, imageAttributes);
	    } // gOffscreen & using.
	  } // imageAttributes & using.
	} // displayBitmap == null
	return displayBitmap;
      } // get
    } // DisplayImage property.
    // Clonability methods.
    public override SubStyle Clone() {
      // Only set properties are copied, so the clone keeps the same unset state. The Image object
      // is shared, not copied.
      TextureBrushStyle newStyle = new TextureBrushStyle();
      if (ImageIsSet) {
	newStyle.Image = image;
      }
      if (WrapModeIsSet) {
	newStyle.WrapMode = wrapMode;
      }
      if (OpacityIsSet) {
	newStyle.Opacity = opacity;
      }
      return newStyle;
    }    
    // Comparability methods.
    public override BrushStyle Union(BrushStyle s) {
      // Properties set on this instance win. Opacities multiply, so 0.5 and 0.8 give 0.4. A
      // default instance returns a clone of s whatever its type.
      if (IsDefault) {
	return (BrushStyle) s.Clone();
      }
      TextureBrushStyle tbs = s as TextureBrushStyle;
      if (tbs == null) {
	return (BrushStyle) Clone();
      }
      TextureBrushStyle resultTbs = new TextureBrushStyle();
      if (ImageIsSet) {
	resultTbs.Image = image;
      } else if (tbs.ImageIsSet) {
	resultTbs.Image = tbs.Image;
      }
      if (WrapModeIsSet) {
	resultTbs.WrapMode = wrapMode;
      } else if (tbs.WrapModeIsSet) {
	resultTbs.WrapMode = tbs.WrapMode;
      }
      resultTbs.Opacity = Opacity * tbs.Opacity;
      return resultTbs;
    }
    /// <summary>
    /// Changes this instance in place, keeping only the properties that both styles set to the same
    /// value.
    /// </summary>
    protected internal override void Intersect(SubStyle subStyle) {
      TextureBrushStyle tbs = subStyle as TextureBrushStyle;
      if (tbs == null) {
	Reset();
      } else {
	if ((!ImageIsSet || !tbs.ImageIsSet || image != tbs.Image)) {
	  ResetImage();
	}
	if ((!WrapModeIsSet || !tbs.WrapModeIsSet || wrapMode != tbs.WrapMode)) {
	  ResetWrapMode();
	}
	if (this.Opacity != tbs.Opacity) {
	  ResetOpacity();
	}
      }
    }
    public override void Reset() {
      ResetImage();
      ResetWrapMode();
      ResetOpacity();
    }
    public override bool Equivalent(BrushStyle brushStyle) {
      TextureBrushStyle tbs = brushStyle as TextureBrushStyle;
      if (tbs == null) {
	return false;
      }
      // Images are compared by reference. Two unset wrap modes count as equal even if their stored
      // values differ.
      if (tbs.ImageIsSet != this.ImageIsSet || (this.ImageIsSet && tbs.Image != image)) {
	return false;
      }
      if (tbs.WrapModeIsSet != this.WrapModeIsSet || (this.WrapModeIsSet && tbs.WrapMode != wrapMode)) {
	return false;
      }
      if (tbs.Opacity != this.Opacity) {
	return false;
      }
      return true;
    }
    internal override Brush ToBrush(DrawContext context) {
      // A wrap mode that was never set is not applied, so the brush keeps TextureBrush's own
      // default.
      TextureBrush textureBrush = new TextureBrush(DisplayImage);
      if (WrapModeIsSet) {
	textureBrush.WrapMode = wrapMode;
      }
      return textureBrush;
    }

    private Image image = null;
    private WrapMode wrapMode = DefaultWrapMode;
    private bool wrapModeSet = false;
    private float opacity = 1.0f;
    /// <summary>
    /// This bitmap is owned by this instance and is disposed by ImageChanged and Dispose, while the
    /// image is only released because clones may share it.
    /// </summary>
    private Bitmap displayBitmap = null;
  }
}
