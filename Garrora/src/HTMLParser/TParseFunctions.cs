/*
 * Extracts plain text from HTML, separates a note's CSS from its body, and rewrites image markup.
 * The two plain-text methods follow the same steps: wrap leading text in a span and run
 * THTMLParser to the end. Each tag is collected as a TAttributeList whose Value gathers the text
 * after it, up to the next tag. The method then walks that list and emits text according to the
 * tag name and the ePlainTextFormatting flags. Text with no '>' is returned as it is, and null
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Linq;
using System.Text.RegularExpressions;


namespace Garrora.HTMLParser
{
  public class TParseFunctions
  {
    //TAGS
    public const string BODY = "<body>";
    public const string BODY_END = "</body>";
    public const string PARAGRAPH = "p";
    public const string PARAGRAPH_END = "/p";
    public const string DIV = "div";
    public const string DIV_END = "/div";
    public const string SPAN = "span";
    public const string SPAN_END = "/span";
    public const string TABLE = "table";
    public const string LINEBREAK = "br";
    public const string LINEBREAK_XHTML = "br /";
    public const string ORDEREDLIST = "ol";
    public const string ORDEREDLIST_END = "/ol";
    public const string UNORDEREDLIST = "ul";
    public const string LISTITEM = "li";
    public const string LISTITEM_END = "/li";
    public const string TABLE_END = "/table";
    public const string TD = "td";
    public const string TD_END = "/td";
    public const string TR = "tr";
    public const string TR_END = "/tr";

  

    /// <summary>
    /// The values are powers of two tested through HasFlag, but the PreserveFormatting branches
    /// compare with ==, so a combination such as 1|2 = 3 takes the non-preserving path with comma
    /// line breaks.
    /// </summary>
    public enum ePlainTextFormatting
    {
        PreserveFormatting = 1,
        CommaLineBreaks = 2,
        FullStopDivs = 4
    }

    //ATTRIBUTE NAMES
    public const string CLASS = "class";
    public const string STYLE = "style";
    public const string IMAGE = "img";
    public const string BOLD = "b";
    public const string BOLD_END = "/b";
    public const string TABLE_CELL = "td";


    /// <summary>
    /// Returns whether the text contains '&gt;'; text without one is passed through unchanged by
    /// the callers.
    /// </summary>
    static bool IsValidHTML(string HTML)
    {        
      HTML.Contains("<");
      return HTML.Contains(">");
    }

    /// <summary>
    /// Returns the decoded text of each p tag that has an attribute named ID, in any letter case,
    /// whose value equals GUID exactly. After each "/p" tag it adds "\r\n" when TextFormatting is
    /// exactly PreserveFormatting, and the text of other tags is left out.
    /// </summary>
    public static string GetPlainTextForAddress(string HTML, ePlainTextFormatting TextFormatting, string GUID)
    {
      string lasttag = "";
      StringBuilder sb = new StringBuilder();

      if (HTML != null)
      {
        if (IsValidHTML(HTML))
        {
          THTMLParser parser = new THTMLParser();
          List<TAttributeList> TAL = new List<TAttributeList>();
          // Without the span wrapper, text before the first tag would be dropped because att is
          // still null when that text is read.
          if (!HTML.StartsWith("<"))
          {
            HTML = "<span>" + HTML + "</span>";
          }
          parser.Source = HTML;
          TAttributeList att = null;
          while (!parser.EOF())
          {
            // '\0' marks a finished tag, which becomes the new target; every other character is
            // appended to the latest tag's Value.
            char line = parser.Parse();
            if (line == '\0')
            {
              att = parser.GetTag();
              TAL.Add(att);
            }
            else
            {
              if (att != null) att.Value += line;
            }
          }
          for (int i = 0; i < TAL.Count; i++)
          {
            if (TAL[i].Name == "p" || TAL[i].Name.ToLower() == "p")
            {
              for (int j = 0; j < TAL[i].Count; j++)
              {
                if (TAL[i][j].Name.ToUpper() == "ID" && TAL[i][j].Value == GUID)
                {
                  sb.Append(replaceHTMLEntitiy(TAL[i].Value));
                }
              }
            }
            else
            {
              if (TAL[i].Name == PARAGRAPH_END)
              {
                if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
                {
                  sb.Append("\r\n");
                }
                else
                {
                  if (TextFormatting.HasFlag(ePlainTextFormatting.CommaLineBreaks) && lasttag != "")
                  {
                    sb.Append(",");
                  }
                }
              }
            }
          }//end for
          TAL = null;
          parser = null;
        }
        else
        {
          sb.Append(HTML);
        }
      }
      return sb.ToString();
    }


    /// <summary>
    /// Builds text only from certain tags: span, strong, em, /strong, /em, div, p, b, /b, td and
    /// FONT add their decoded text, while "/p" and br add separators. img tags are dropped before
    /// the walk, and any other tag adds nothing. For example "Hello&lt;br&gt;World" is wrapped to
    /// "&lt;span&gt;Hello&lt;br&gt;World&lt;/span&gt;". That gives "Hello\r\nWorld" with
    /// PreserveFormatting, "Hello, World" with CommaLineBreaks and "Hello" with FullStopDivs alone,
    /// since the br text is kept only in the first two cases.
    /// </summary>
    public static string GetPlainText(string HTML, ePlainTextFormatting TextFormatting)
    {
      //-------------------------------------------------------------------
      string lasttag = "";
      StringBuilder sb = new StringBuilder();
      //-------------------------------------------------------------------

      if (HTML != null)
      {
        if (IsValidHTML(HTML))
        {
          THTMLParser parser = new THTMLParser();
          List<TAttributeList> TAL = new List<TAttributeList>();
          if (!HTML.StartsWith("<"))
          {
            HTML = "<span>" + HTML + "</span>";
          }
          parser.Source = HTML;
          TAttributeList att = null;
          while (!parser.EOF())
          {
            char line = parser.Parse();
            if (line == '\0')
            {
              att = parser.GetTag();
              // The comparison with "img" is exact, so an upper-case IMG tag stays in the list,
              // but it matches none of the name tests below and adds no text.
              if (att.Name != IMAGE)
              {
                TAL.Add(att);
              }
            }
            else
            {
              if (att != null) att.Value += line;
            }
          }
          for (int i = 0; i < TAL.Count; i++)
          {
            if (TAL[i].Name.ToLower() == SPAN)
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == "strong" || TAL[i].Name.ToLower() == "em")
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == "/strong" || TAL[i].Name.ToLower() == "/em")
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == DIV)
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
                sb.Append("\r\n");
              }
              else
              {
                // With FullStopDivs each div's text is preceded by ". ", so
                // "<div>A</div><div>B</div>" gives ". A. B".
                if (TextFormatting.HasFlag(ePlainTextFormatting.FullStopDivs))
                {
                  sb.Append(". " + replaceHTMLEntitiy(TAL[i].Value));
                }
                else
                {
                  sb.Append(replaceHTMLEntitiy(TAL[i].Value));
                }
              }
            }
            // This test starts a second chain, separate from the one above, so every tag is
            // checked against both.
            if (TAL[i].Name.ToLower() == "p" || TAL[i].Name.ToLower() == "p")
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == "b")
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == BOLD_END)
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToLower() == PARAGRAPH_END)
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append("\r\n");
              }
              else
              {
                // lasttag is empty only while the first tag in the list is handled, so a "/p" in
                // first place never adds a comma.
                if (TextFormatting.HasFlag(ePlainTextFormatting.CommaLineBreaks) && lasttag != "")
                {
                  sb.Append(", ");
                }
              }
            }
            else if (TAL[i].Name.ToLower() == LINEBREAK || TAL[i].Name.ToLower() == LINEBREAK_XHTML || TAL[i].Name.ToLower() == LINEBREAK_XHTML.Replace(" ", ""))
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                // The br text is appended without decoding here; the decode of the whole result at
                // the end covers it.
                sb.Append("\r\n" + TAL[i].Value);
              }
              else
              {
                if (TextFormatting.HasFlag(ePlainTextFormatting.CommaLineBreaks))
                {
                  sb.Append(", " + TAL[i].Value);
                }
              }
            }
            else if (TAL[i].Name.ToLower() == "td")
            {
              if (TextFormatting == ePlainTextFormatting.PreserveFormatting)
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
              else
              {
                sb.Append(replaceHTMLEntitiy(TAL[i].Value));
              }
            }
            else if (TAL[i].Name.ToUpper() == "FONT")
            {
              sb.Append(replaceHTMLEntitiy(TAL[i].Value));
            }
            lasttag = TAL[i].Name;
          }//end for
          TAL = null;
          parser = null;
        }
        else
        {
          sb.Append(HTML);
        }
      }

      //-------------------------------------------------------------------
      string holdingString = sb.ToString();

      sb.Clear();

      // Leading "\r\n" pairs, such as those from a br or "/p" at the start, are removed before the
      // final decode.
      while (holdingString.StartsWith("\r\n"))
      {
        holdingString = holdingString.Substring(2);
      }
      //-------------------------------------------------------------------
      
      return replaceHTMLEntitiy(holdingString);
    }

    /// <summary>
    /// Decodes HTML entities with HttpUtility.HtmlDecode, e.g. "&amp;amp;" becomes "&amp;".
    /// </summary>
    public static string replaceHTMLEntitiy(string htmlText)
    {
      return System.Web.HttpUtility.HtmlDecode(htmlText);
    }

    /// <summary>
    /// Rebuilds a note as a style block holding all extracted CSS, followed by the body content,
    /// each part on its own line; a note that does not match the body pattern is returned
    /// unchanged.
    /// </summary>
    public static string StripHtmlGubbinsFromNote(string text)
    {
      Tuple<string, string> element = ParseCssAndBodyFromNote(text);

      if (element != null)
      {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<style>");
        sb.AppendLine(element.Item1);
        sb.AppendLine("</style>");
        sb.AppendLine(element.Item2);
        return sb.ToString();
      }
      else
      {
        return text;
      }
    }

    /// <summary>
    /// Item1 is the CSS from a style block inside head joined with one at the start of the body,
    /// and Item2 is the markup before "&lt;/body&gt;"; null means no match. The doctype-to-head
    /// part and the leading body style part are optional, but "&lt;body" and "&lt;/body&gt;" are
    /// required.
    /// </summary>
    public static Tuple<string, string> ParseCssAndBodyFromNote(string text)
    {
      Regex r = new Regex(@"(<!DOCTYPE[^<]*<html[^<]*<head[^>]*>[\s\S\r\n]*<style[^>]*>([\s\S\r\n]*)</style>[\s\S\r\n]*)?<body.*>([\s\S\r\n]*<style[^>]*>([\s\S\r\n]*)</style>)?([\s\S\r\n]*)</body>");
      Match m = r.Match(text);
      string cssString = string.Empty;
      string cssBodyString = string.Empty;
      string bodyString = string.Empty;

      if (m.Groups.Count == 5)
      {
        string headerString = m.Groups[1].Value;
        cssBodyString = m.Groups[3].Value;
        bodyString = m.Groups[4].Value;

        return new Tuple<string, string>(headerString + cssBodyString, bodyString);
      }
      else
      {
        // Group 2 is the head's style content, group 4 the body's leading style content and group
        // 5 the rest of the body; the two CSS strings are joined with nothing between them.
        if (m.Success && m.Groups.Count == 6)
        {
          cssString = m.Groups[2].Value;
          cssBodyString = m.Groups[4].Value;
          bodyString = m.Groups[5].Value;

          return new Tuple<string, string>(cssString + cssBodyString, bodyString);
        }
      }

      return null;
    }

    /// <summary>
    /// Rewrites each src="cid: prefix to a site-relative image path, keeping the content id after
    /// it; the match is exact, so single-quoted or upper-case sources are unchanged.
    /// </summary>
    public static string ConvertCidImageToGarroraRemoteFormat(string html)
    {
      return html.Replace(@"src=""cid:", @"src=""/Auxiliary/CidImage/");
    }

    /// <summary>
    /// Removes a width="digits" and then a height="digits" from img markup, keeping the surrounding
    /// text, e.g. &lt;img src="a.png" width="20" height="10"&gt; becomes &lt;img src="a.png"  &gt;
    /// with two spaces left. Because .* is greedy and stops at line ends, each match runs from an
    /// &lt;img to the last '&gt;' on its line.
    /// </summary>
    public static string RemoveDimensionAttributesFromImageTags(string html)
    {
      string widthRemoved = System.Text.RegularExpressions.Regex.Replace(html, @"(<img.*)(width=""\d*"")(.*>)", @"$1$3");
      return System.Text.RegularExpressions.Regex.Replace(widthRemoved, @"(<img.*)(height=""\d*"")(.*>)", @"$1$3");
    }
  }
}
