/*
 * A printable text label entity that draws itself through a renderer and computes its own size
 * from the resolved style and font. When AutoSize is on, GetSize measures the current text,
 * converts the pixel result to units by dividing by the renderer DPI, and writes that into both
 * Size and a cached StoredSize. The parameterless GetSize returns only that cache, so it is
 * meaningful only after a renderer-based GetSize call. Split keeps the tail of another label's
 * text for wrapping across pages.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using Newtonsoft.Json;

namespace Garrora.Printing.Shared.Entities
{
	public class TextEntity : Entity, IText, IHasTransform, IHasSize, INotifyPropertyChanged, IHasFormatMasks
	{
		//
		// Private Members
		//
		private TransformComponent _Transfrom;

		private SizeComponent _Size;

		private bool _IsMultiLine;

		[XmlIgnore]
		public override string HelpContext
		{
			get
			{
				return @"https://redirect.example/34";
			}
		}

		[JsonIgnore]
		[XmlIgnore]
		public string OriginalText { get; set; }
		
		public Entity.eAlignment HorizontalAlignment { get; set; }
		public Entity.eVAlignment VerticalAlignment { get; set; }

		public TransformComponent Transform
		{
			get
			{
				return _Transfrom;
			}
			set
			{
				_Transfrom = value;
			}
		}

		public SizeComponent Size
		{
			get
			{
				return _Size;
			}
			set
			{
				_Size = value;
			}
		}


		[Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
		public virtual string Text { get; set; }

		public bool IsInput { get; set; }

		/// <summary>
		/// Reports true when the flag is set or the text contains a CRLF pair, so a lone "\n" does
		/// not make a label multi-line by itself.
		/// </summary>
		public bool IsMultiLine 
		{
			get 
			{
				return _IsMultiLine || DoesTextHaveCarriageReturns();
			}
			set 
			{
				_IsMultiLine = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		private bool DoesTextHaveCarriageReturns()
		{
			return !string.IsNullOrWhiteSpace(Text) && Text.Contains("\r\n");
		}

		/// <summary>
		/// Reads and writes through Transform, so it requires Transform to be non-null.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public float Rotation 
		{
			get 
			{
				return this.Transform.Rotation;
			}
			set 
			{
				this.Transform.Rotation = value;
			}
		}

		/// <summary>
		/// New labels start with a 0.6 by 0.15 size and placeholder text.
		/// </summary>
		public TextEntity()
		{
			Transform = new TransformComponent();
			Size = new SizeComponent() { Width = 0.6F, Height = 0.15F };

			Text = "New Label";
		}

		public override int Render(Interfaces.IRenderer renderer)
		{
			renderer.DrawString(this);

			return 1;
		}

		public BindingList<string> Converters { get; set; } = new BindingList<string>();

		public PrintEngine.eFormatType FormatType { get; set; } = PrintEngine.eFormatType.PlainText;

		public BindingList<TagFormatMask> FormatMasks { get; set; } = new BindingList<TagFormatMask>();

		/// <summary>
		/// Builds a font from the style's size and style flags, measures the text, and overwrites
		/// Size with the measured value, so any manual size is lost.
		/// </summary>
		private SizeF getSizeFromStyleAndContent(Shared.Components.StyleComponent st, FontFamily ff, IRenderer renderer)
		{
			using (var font = new Font(ff, st.FontSize, st.FontStyleEnum))
			{
				string text = Text;
				// UDF entities are measured by their displayed text rather than the raw Text.
				if(this is UDFEntity)
				{
					text = ((UDFEntity)this).DisplayText;
				}

				var size = renderer.MeasureString(text, font).ToSizeF();

				if (_Size == null)
				{
					_Size = new SizeComponent() { Height = (size.Height / renderer.DPIY), Width = (size.Width / renderer.DPIX) };
				}
				else
				{
					// For example, a 192 by 48 pixel measurement at 96 DPI becomes a 2.0 by 0.5
					// size.
					_Size.Width = size.Width / renderer.DPIX;
					_Size.Height = size.Height / renderer.DPIY;
				}

				// Keeps the unit size for the parameterless GetSize, while the return value stays
				// in pixels.
				StoredSize = new SizeF(_Size.Width, _Size.Height);

				return size;
			}
		}


		public bool AutoSize { get; set; } = true;

		private SizeF StoredSize = SizeF.Empty;

		/// <summary>
		/// With AutoSize on, the label is always re-measured; otherwise the stored Size is
		/// converted to pixels with the renderer DPI.
		/// </summary>
		public SizeF GetSize(IRenderer renderer)
		{
			var st = renderer.ResolveStyle(ClassName);
			var ff = renderer.ResolveFont(st);

			if (AutoSize)
			{
				return getSizeFromStyleAndContent(st, ff, renderer);
			}

			if (!IsMultiLine && AutoSize)
			{
				return getSizeFromStyleAndContent(st, ff, renderer);
			}
			else
			{
				// A null Size falls back to measuring so there is always a result.
				if (Size == null)
				{
					return getSizeFromStyleAndContent(st, ff, renderer);
				}
				else
				{
					return new SizeF(Size.GetWidth(renderer.DPIX), Size.GetHeight(renderer.DPIY));
				}
			}
		}

		/// <summary>
		/// Returns SizeF.Empty until a measurement has run.
		/// </summary>
		public SizeF GetSize()
		{
			return StoredSize;
		}

		public override string ToString()
		{
			return string.Format("Label ({0})", Text);
		}

		public override object Clone()
		{
			return ObjctCopy.Copy(this);
		}
		/// <summary>
		/// A label with a class name asks for that named style; otherwise it uses the base lookup.
		/// </summary>
		public override StyleComponent ResolveStyle() 
		{
			if (ClassName != null)
				return RequestStyle(ClassName);

			return base.ResolveStyle();
		}

		public override void Split(Entity original, WrapComponent wrapInfo)
		{
			if (original is TextEntity)
			{
				var textOriginal = (TextEntity)original;
				// Keeps the text from WrapIndex onward, so "Hello world" with WrapIndex 6 becomes
				// "world"; WrapIndex must lie within the original text.
				string newText = textOriginal.Text.Substring(wrapInfo.WrapIndex, textOriginal.Text.Length - wrapInfo.WrapIndex);
				Text = newText;
			}
			base.Split(original, wrapInfo);
		}
	}
}
