/*
 * Holds a block of markup text with its font name, size and line indent, and hands the actual
 * drawing to the renderer. Setting FormattedText, FontSize or LineIndent, or a size change, sets
 * LayoutInvalid, and Render runs Layout before drawing whenever that flag is set or the renderer's
 * horizontal DPI differs from LastLayoutDPI. When content overflows, Split stores the wrap index
 * in RenderBlockIndexStart so the continuation copy starts drawing from that block. GetWords is a
 * static helper that splits text into words, each keeping its trailing space.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Parse;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Garrora.Printing.Shared.Entities
{
    public class FormattedTextEntity : Entity, Interfaces.IRenderable, Interfaces.IHasTransform, Interfaces.IHasSize, Interfaces.IHasFormatMasks
    {
        [XmlIgnore]
        public override string HelpContext => "https://help.reportdesigner.example/35";

        /// <summary>
        /// BindingList raises list-change events, so editors bound to it see masks as they are
        /// added or removed.
        /// </summary>
        public BindingList<TagFormatMask> FormatMasks { get; set; } = new BindingList<TagFormatMask>();

        public string FormattedText {
            get => _FormattedText;
            set
            {
                // Only a real change invalidates layout; assigning the same string keeps the
                // current layout.
                if(_FormattedText != value)
                {
                    _FormattedText = value;
                    LayoutInvalid = true;
                }
            }
        }
        private string _FormattedText = "Double click to enter text...";
        public string FontName { get; set; } = "Calibri";
        
        /// <summary>
        /// Excluded from XML serialization, so it holds runtime state only.
        /// </summary>
        [XmlIgnore]
        public List<Line> TextLines;

        [XmlIgnore]
        public int RenderBlockIndexStart { get; set; }

        /// <summary>
        /// Unlike FormattedText, this setter and LineIndent's invalidate layout on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public float FontSize { get => _FontSize; set { _FontSize = value; LayoutInvalid = true; } } 
        private float _FontSize = 12;

        public float LineIndent {
            get => _LineIndent;
            set
            {
                _LineIndent = value;
                LayoutInvalid = true;
            }
        }
        private float _LineIndent = 0.3f;

        TransformComponent _Transfrom;
        SizeComponent _Size;
        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }
        public string BindingProperty { get; set; } = null;

        /// <summary>
        /// Compared with renderer.DPIX in Render; starting at 0 means any real DPI forces a layout
        /// on the first render.
        /// </summary>
        private float LastLayoutDPI = 0;

        [XmlIgnore]
        internal bool LayoutInvalid { get; set; } = true;
        [XmlIgnore]
        public MarkdownParser parser = new MarkdownParser();
        /// <summary>
        /// Static, so one instance is shared by every entity; measuring trailing spaces matters
        /// because GetWords leaves the separating space on each word.
        /// </summary>
        [XmlIgnore]
        public static readonly StringFormat sf = new StringFormat(StringFormat.GenericTypographic)
        {
            FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip
        };//Special string format to make sure measure is acurate with trailing spaces

        public FormattedTextEntity()
        {
            _Transfrom = new TransformComponent();
            _Size = new SizeComponent { Width = 2f, Height = 1f };
        }

        /// <summary>
        /// Get the line indent in pixels
        /// </summary>
        /// <returns></returns>
        public float GetIndent(float dpi)
        {
            // LineIndent is in inches, so at 96 DPI the default 0.3 gives 28.8 pixels.
            return LineIndent * dpi;
        }

        public override void OnSizeChanged()
        {
            LayoutInvalid = true;
            base.OnSizeChanged();
        }

        private float GetMaxRowHeight(Line b)
        {
            // Returns the tallest block's height, or 0 for a line with no blocks.
            float max = 0;
            foreach (var block in b.Blocks)
            {
                if (block.LayoutSize.Height > max)
                {
                    max = block.LayoutSize.Height;
                }
            }
            return max;
        }

        /// <summary>
        /// Method for breaking up a string into words
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<string> GetWords(string text)
        {
            // Each space closes the current word and stays attached to it: "ab  c" gives "ab ", "
            // ", "c". An empty string gives an empty list, and a null string throws.
            int i = 0;
            List<string> words = new List<string>();
            StringBuilder sb = new StringBuilder();

            for(; i < text.Length; i++)
            {
                sb.Append(text[i]);
                if(text[i] == ' ')
                {
                    words.Add(sb.ToString());
                    sb.Clear();
                }
            }    
    
            if(sb.Length > 0)
            {
                words.Add(sb.ToString());
            }
            return words;
        }

        private void Layout(Interfaces.IRenderer renderer)
        {

        }

        public override object Clone()
        {
            // Marks this instance's layout invalid before the copy is taken.
            LayoutInvalid = true;
            return Core.ObjctCopy.Copy<FormattedTextEntity>(this);
        }

        public override void OnSelected(DocumentOutline doc)
        {
            base.OnSelected(doc);
        }

        public override int Render(Interfaces.IRenderer renderer)
        {
            // A DPI change alone also triggers layout, because pixel measurements depend on it.
            if(LayoutInvalid || LastLayoutDPI != renderer.DPIX)
            {
                Layout(renderer);
            }

            renderer.DrawFormattedString(this);//Call the method directly on interface, so the concrete type doesnt have to be handled inside the generic method
                                               //on the renderer
            
            return 1;
        }

        public override void Split(Entity original, WrapComponent wrapInfo)
        {
            // The wrap index tells the renderer which block to resume from, so already drawn
            // blocks are not repeated on the next page.
            this.RenderBlockIndexStart = wrapInfo.WrapIndex;
            base.Split(original, wrapInfo);
        }

        public override string ToString()
        {
            return "Formatted Text";
        }

        protected override bool HitTest(float xPX, float yPX, Entity current, Interfaces.IRenderer renderer, float zoom)
        {
            return base.HitTest(xPX, yPX, current, renderer, zoom);
        }

        public SizeF GetSize()
        {
            return new SizeF(0, 0);
        }

        public SizeF GetSize(Interfaces.IRenderer renderer)
        {
            return GetSize();
        }

    }
}
