using Net.Sgoliver.NRtfTree.Core;
using System.Collections.Generic;
using System.Drawing;
using System.Net;

namespace Garrora.NRtfTree
{
	public class GarroraRTFParser : SarParser
	{
		#region Class Fields
		/// <summary>
		/// Stays false until the first "cf" keyword; before then text is read as font table
		/// entries.
		/// </summary>
		private bool startOfTextFound = false;

		/// <summary>
		/// Red and green are held until the "blue" keyword completes a colour table entry.
		/// </summary>
		private int red;
		private int green;

		private List<string> colors;
		private List<string> fontNames;

		private string doc;
		private string fontName = "";
		private string fontColour = "";

		private bool bold = false;
		private bool italic = false;
		private bool underline = false;
		#endregion

		#region Constructors
		public GarroraRTFParser() : base()
		{
			colors = new List<string>();
			fontNames = new List<string>();
		}
		#endregion

		#region Properties
		public string HTMLDocument
		{
			get { return doc; }
		}
		#endregion

		#region Class Methods
		/// <summary>
		/// Begin the process of converting RTF to HTML.
		/// </summary>
		public override void StartRtfDocument()
		{
			this.doc = "<HTML><HEAD></HEAD><BODY>";
		}

		/// <summary>
		/// Close the HTML tags we're still processing.
		/// </summary>
		public override void EndRtfDocument()
		{
			this.doc += "</BODY></HTML>";
		}

		/// <summary>
		/// RTF group processing is redundant with current HTML conversion, so this is unused.
		/// </summary>
		public override void StartRtfGroup()
		{
		}

		public override void EndRtfGroup()
		{
			return;
		}

		/// <summary>
		/// Control symbols are ignored.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="hasParam"></param>
		/// <param name="param"></param>
		public override void RtfControl(string key, bool hasParam, int param)
		{
		}

		public override void RtfKeyword(string key, bool hasParam, int param)
		{
			switch (key)
			{
				case "qr":
					{
						this.doc += "<DIV ALIGN=\"right\">";
						break;
					}
				case "ql":
					{
						this.doc += "<DIV ALIGN=\"left\">";
						break;
					}
				case "qc":
					{
						this.doc += "<DIV ALIGN=\"center\">";
						break;
					}
				case "qj":
					{
						this.doc += "<DIV ALIGN=\"justify\">";
						break;
					}
				case "par":
					{
						this.doc += "<BR>";
						break;
					}
				case "f":
					//fontName tags need to come after the id has been referenced already - depends on RTF format.
					{
						//Check whether this font is defined in the RTF file
						if (param < this.fontNames.Count)
						{
							this.doc += "<FONT face=\"" + this.fontNames[param] + "\">";
						}
						break;
					}
				case "cf":
					//colour tags need to come after the id has been referenced already - depends on RTF format.
					{
						startOfTextFound = true;
						// Colour 0 is the colour table's leading automatic entry, which has no
						// colour words and so is not collected; colour n is the n-th collected one.
						// The colour table must come before its use.
						if (param >= 1 && param - 1 < this.colors.Count)
						{
							this.doc += "<FONT color = \"" + this.colors[param - 1] + "\">";
						}
						break;
					}
				case "red":
					{
						this.red = param;
						break;
					}
				case "green":
					{
						this.green = param;
						break;
					}
				case "blue":
					{
						int blue = param;

						// Example: red 255, green 0, blue 128 gives "#FF0080". Red and green keep
						// their previous values if the entry omits them.
						Color myColor = Color.FromArgb(red, green, blue);
						colors.Add(System.Drawing.ColorTranslator.ToHtml(myColor));
						break;
					}
				case "b":
					{
						bold = !(hasParam && param == 0);
						break;
					}
				case "i":
					{
						italic = !(hasParam && param == 0);
						break;
					}
				case "ul":
					{
						underline = !(hasParam && param == 0);
						break;
					}
			}

			return;
		}

		/// <summary>
		/// RTFText is text that is converted into text inside an RTF box.
		/// </summary>
		/// <param name="text">The unformatted text referenced by the RTF doc.</param>
		public override void RtfText(string text)
		{
			if (startOfTextFound)
			{
				// fontName and fontColour are never set anywhere shown, so these branches only run
				// if that changes.
				if ((fontName != "") || (fontColour != ""))
				{
					if (fontColour == "")
					{
						this.doc += "<FONT NAME=\"" + fontName + "\">";
					}
					else
					{
						if (fontName == "")
						{
							this.doc += "<FONT COLOR=\"" + fontColour + "\">";
						}
						else
						{
							this.doc += "<FONT NAME=\"" + fontName + "\" COLOR=\"" + fontColour + "\">";
						}
					}
				}

				if (bold)
				{
					this.doc += "<B>";
				}
				if (italic)
				{
					this.doc += "<I>";
				}
				if (underline)
				{
					this.doc += "<U>";
				}

				this.doc += WebUtility.HtmlEncode(text);

				if ((fontName != "") || (fontColour != ""))
				{
					doc += "</FONT>";
				}

				// Formatting is reset after every text run, so bold, italic and underline apply
				// only to the next run.
				fontName = "";
				fontColour = "";

				if (bold)
				{
					doc += "</B>";
				}
				if (italic)
				{
					doc += "</I>";
				}
				// Closing tags are emitted in B, I, U order, the same as opening, so nested tags
				// overlap.
				if (underline)
				{
					doc += "</U>";
				}

				bold = false;
				italic = false;
				underline = false;
			}
			else
			{
				//see if these are fonts
				// Every name is kept, installed or not, so later indexes used by "f" stay in
				// table order.
				fontNames.Add(text.Replace(";", ""));
			}

			return;
		}
		#endregion
	}
}
