/*
 * Loads the notes stored against one property of a TBase object, sorts them by DateAdded and
 * renders them into two strings. Notes holds HTML, or plain text in plain mode, and
 * Notes_Formatted holds markdown-style text. The constructors pick one of three private builders,
 * or build plain text inline, and each builder fills _Notes, _htmlNotes and _FlipperText from the
 * same list. The builders read _baseObject, _property and _IsReadOnly, so constructors must set
 * those fields before calling them. In the markdown text, edit and delete actions appear as tokens
 * such as "[CMD:E:42/]" for note ID 42.
 */
using System;
using System.Collections.Generic;
using Garrora.HTMLParser;
using Garrora.Data;
using Garrora.Printing.Parse;

namespace Garrora.Notes
{
	public class TPowerNoteWrapper
	{
		/// <summary>
		/// Opening of an anchor whose href carries the command and a note ID; callers append the ID
		/// and close the tag, so ID 42 gives &lt;a href="editcommand=42"&gt;.
		/// </summary>
		public const string EDIT_COMMAND = "<a href=\"editcommand=";
		public const string DELETE_COMMAND = "<a href=\"deletecommand=";
		private List<TNote> _Notes = new List<TNote>( );
		/// <summary>
		/// Holds HTML in the rich builders but plain text when a builder runs in plain-text mode;
		/// it is returned unchanged by Notes.
		/// </summary>
		private string _htmlNotes = string.Empty;
		/// <summary>
		/// Markdown-style text returned by Notes_Formatted; it stays empty in plain-text mode of
		/// the builders and in BuildRemotenotes.
		/// </summary>
		private string _FlipperText = string.Empty;
		private string _property = string.Empty;
		private TBase _baseObject;
		private bool _IsReadOnly = true;

		public List<TNote> NotesList
		{
			get
			{
				return _Notes;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return _IsReadOnly;
			}
			set
			{
				_IsReadOnly = value;
			}
		}

		public string Property
		{
			get
			{
				return _property;
			}
			set
			{
				_property = value;
			}
		}

		public string Notes
		{
			get
			{
				return _htmlNotes;
			}
		}

		public string Notes_Formatted
		{
			get
			{
				return _FlipperText;
			}
		}

		/// <summary>
		/// Determine if the Wrapper has Notes
		/// </summary>
		public bool HasNotes
		{
			get
			{
				return _Notes != null && _Notes.Count > 0;
			}
		}

		/// <summary>
		/// Determine if the Wrapper has Formatted Notes.
		/// In a list - any Note with a Formatted version makes this true; an empty list counts as true.
		/// </summary>
		public bool HasFormattedNotes
		{
			get
			{
				// A null list gives false, an empty list gives true, and otherwise the result is
				// true as soon as one note has non-empty formatted text.
				bool bResult = false;

				if( _Notes != null )
				{
					foreach( TNote note in _Notes )
					{
						if( !string.IsNullOrEmpty( note.Notes_Formatted ) )
						{
							bResult = true;
							break;
						}
					}

					if( _Notes.Count == 0 )
					{
						bResult = true;
					}
				}

				return bResult;
			}
		}

		/// <summary>
		/// Passes isRemote false and leaves showEditButton at true, so this path always goes
		/// through Buildnotes.
		/// </summary>
		public TPowerNoteWrapper( TBase baseObject, string property, bool plainText, bool isReadOnly )
			: this( baseObject, property, plainText, isReadOnly, false )
		{

		}

		/// <summary>
		/// Builds plain text inline without storing baseObject or property, so Property stays empty
		/// and IsReadOnly keeps its default true. Notes are always ordered oldest first. With
		/// plainText false, the list is loaded but both strings stay empty.
		/// </summary>
		public TPowerNoteWrapper( TBase baseObject, string property, bool plainText )
		{
			if( baseObject == null )
			{
				return;
			}

			if( string.IsNullOrEmpty( property ) )
			{
				return;
			}

			_Notes = TNote.GetList( baseObject, property );
			_Notes.Sort( ( a, b ) => a.DateAdded.CompareTo( b.DateAdded ) );
			string flipperText = "";
			if( _Notes.Count > 0 )
			{
				if( plainText )
				{
					for( int i = 0; i < _Notes.Count; i++ )
					{
						string notesOne = "";

						string htmlnotesone = string.Empty;
						bool bUseFlipperText = false;

						// The HTML and flag returned through the ref arguments are not used after
						// this call; only the returned plain text is appended.
						notesOne += TBase.GetPlainText( _Notes[i].Notes, _Notes[i].Notes_Formatted, ref htmlnotesone, ref bUseFlipperText ) + System.Environment.NewLine;

						_htmlNotes += notesOne;

						// For the markdown text, a note's formatted version is used when present,
						// otherwise its plain-text field is used, and a note with neither adds
						// nothing.
						if( !string.IsNullOrEmpty( _Notes[i].Notes_Formatted ) )
						{
							flipperText += _Notes[i].Notes_Formatted + System.Environment.NewLine;
						}
						else if( string.IsNullOrEmpty( _Notes[i].Notes_Formatted ) && !string.IsNullOrEmpty( _Notes[i].Notes_PlainText ) )
						{
							flipperText += _Notes[i].Notes_PlainText + System.Environment.NewLine;
						}
					}
				}
			}
		
			_FlipperText = flipperText;
		}

		/// <summary>
		/// Per-note template; #STYLE, #TIMESTAMP and #NOTE are replaced in that order, so note
		/// bodies inserted last are never scanned for the other placeholders.
		/// </summary>
		static string tableHTML = "<div class=\"#STYLE\">#TIMESTAMP</div>" +
									"<div>#NOTE</div>";

		static string timeStampCSS = "<style> .timestamp { background-color : #f0f0f0;} " +
												" .hyperlink { color:#0000FF;background-color:transparent;font-family:Verdana; font-size:8pt; font-weight:normal; font-style:normal; text-decoration: underline; }" +
												" .timestampStyle { font-weight : bold;}</style>";

		/// <summary>
		/// Same rules as timeStampCSS, except that .timestamp also sets the Verdana 8pt font.
		/// </summary>
		static string timeStampCSSGarrora = "<style> .timestamp { background-color : #f0f0f0;font-family:Verdana; font-size:8pt; font-weight:normal; font-style:normal;} " +
												" .hyperlink { color:#0000FF;background-color:transparent;font-family:Verdana; font-size:8pt; font-weight:normal; font-style:normal; text-decoration: underline; }" +
												" .timestampStyle { font-weight : bold;}</style>";
		/// <summary>
		/// Fields are assigned first because both builders read _baseObject, _property and
		/// IsReadOnly rather than their own parameters.
		/// </summary>
		public TPowerNoteWrapper( TBase baseObject, string property, bool plainText, bool isReadOnly, bool isRemote, bool showEditButton = true )
		{
			_IsReadOnly = isReadOnly;
			_property = property;
			_baseObject = baseObject;

			if( isRemote )
			{
				BuildRemotenotes( plainText );
				return;
			}
			Buildnotes( plainText, showEditButton );
		}

		public TPowerNoteWrapper( TBase baseObject, string property, bool hasEditPrivs, float paramThatDoesNothingButGivesMethodADifferentSignature = 0.01f)
		{
			// The builder sorts by IsReadOnly, so setting it false here before the call makes
			// BuildRemote5Notes order notes oldest first.
			_IsReadOnly = false;
			_property = property;
			_baseObject = baseObject;
			BuildRemote5Notes( false, hasEditPrivs );
		}
		/// <summary>
		/// Builds HTML and markdown text together from one pass over the notes; plainText is
		/// accepted but not read in the body.
		/// </summary>
		private void BuildRemote5Notes( bool plainText, bool showEditButton )
		{

			if( _baseObject == null )
			{
				return;
			}

			if( String.IsNullOrEmpty( _property ) )
			{
				return;
			}

			_Notes = TNote.GetList( _baseObject, _property );

			if( IsReadOnly )
			{
				_Notes.Sort( ( a, b ) => b.DateAdded.CompareTo( a.DateAdded ) );
			}
			else
			{
				_Notes.Sort( ( a, b ) => a.DateAdded.CompareTo( b.DateAdded ) );
			}

			if( _Notes.Count > 0 )
			{
				_htmlNotes = "";

				// The style block is prepended only for the Garrora major flavour; otherwise the
				// HTML starts directly with the outer div.
				if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora )
				{
					_htmlNotes = timeStampCSSGarrora;
				}
				_htmlNotes += "<div>";
				for( int i = 0; i < _Notes.Count; i++ )
				{
					string user;
					string userMod;
					TNote note = _Notes[i];

					string flipperNote = "";

					bool isGarroraRemote = false;

					// Grants an Edit link for this note even when showEditButton is false, but
					// only if all four conditions hold. The app must be the GarroraRemote minor
					// flavour, the user must hold the create privilege, the current user must be
					// the last modifier, and the property must be "ActualWorkDone".
					if( ( TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.GarroraRemote ) && 
						( TContext.Current.UserInfo.User.HasPrivilege( TConst.ePriv.GarroraRemote2JobsCanCreate )) && 
						note.ModifiedUserID == TContext.Current.UserInfo.User.ID &&
						Property == "ActualWorkDone"
						)
					{
						isGarroraRemote = true;
					}

					// Clone on a string returns the same instance, but Replace always produces new
					// strings, so the static template is never altered.
					string timeStampHTML = ( string )tableHTML.Clone( );
					timeStampHTML = timeStampHTML.Replace( "#STYLE", "timestamp" );
					// A positive ModifiedUserID adds a "Modified by" part; the HTML timestamp uses
					// the fixed dd/MM/yy HH:mm:ss format, and user names are HTML-encoded.
					if( note.ModifiedUserID > 0 )
					{
						user = TUser.GetUserName( note.AddedUserID, "unknown" );
						userMod = TUser.GetUserName( note.ModifiedUserID, "unknown" );
						timeStampHTML = timeStampHTML.Replace( "#TIMESTAMP", "<span class=\"timestampStyle\">" +
							note.DateAdded.ToString( "dd/MM/yy HH:mm:ss" ) + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + " | Modified by " + System.Net.WebUtility.HtmlEncode( userMod ) + "</span>" );
					}
					else
					{
						user = TUser.GetUserName( note.AddedUserID, "unknown" );
						timeStampHTML = timeStampHTML.Replace( "#TIMESTAMP", "<span class=\"timestampStyle\">" + note.DateAdded.ToString( "dd/MM/yy HH:mm:ss" ) + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + "</span>" );
					}
					// The markdown header is built only for notes with formatted text, and it uses
					// DateAdded.ToString() with the current culture rather than the fixed HTML
					// format.
					if( !string.IsNullOrEmpty( _Notes[i].Notes_Formatted ) )
					{
						if( note.ModifiedUserID > 0 )
						{
							// Every header after the first starts with an extra newline, so
							// consecutive notes are separated by a blank line.
							string NewLine = i == 0 ? "" : System.Environment.NewLine;
							userMod = TUser.GetUserName( note.ModifiedUserID, "unknown" );
							flipperNote = string.Format( "**{0} | Modified by {1}**{2}", NewLine + _Notes[i].DateAdded.ToString( ) + " - Created by " + user, userMod, System.Environment.NewLine );
						}
						else
						{
							string NewLine = i == 0 ? "" : System.Environment.NewLine;
							flipperNote = string.Format( "**{0}**{1}", NewLine + _Notes[i].DateAdded.ToString( ) + " - Created by " + user, System.Environment.NewLine );
						}
					}
					// The note body is inserted exactly as stored, without encoding.
					timeStampHTML = timeStampHTML.Replace( "#NOTE", note.Notes );

					// The non-short-circuit | evaluates both flags, but it gives the same result
					// as ||.
					if( showEditButton | isGarroraRemote )
						timeStampHTML = timeStampHTML + "<a href=\"#\" class=\"editNote\" data-noteid=\"" + note.ID.ToString( ) + "\"><span class=\"hyperlink\">Edit</span></a>&nbsp;&nbsp;";

					timeStampHTML += "<br />";
					timeStampHTML += "<br />";

					_htmlNotes += timeStampHTML;

					// Notes without formatted text add nothing to the markdown text here, not even
					// their edit token.
					if( !string.IsNullOrEmpty( _Notes[i].Notes_Formatted ) )
					{
						_FlipperText += flipperNote;
						_FlipperText += _Notes[i].Notes_Formatted;
						_FlipperText += System.Environment.NewLine;
						if( showEditButton | isGarroraRemote )
							_FlipperText += "[CMD:E:" + _Notes[i].ID.ToString( ) + "/]";
					}
				}

				_htmlNotes += "</div>";
			}
		}
		/// <summary>
		/// Runs in one of three modes. Plain text returns early and leaves _FlipperText empty.
		/// Read-only mode renders timestamped HTML blocks with optional Edit/Delete links and
		/// matching markdown tokens. Editable mode wraps each note body in a bare div.
		/// </summary>
		private void Buildnotes( bool plainText, bool showEditButton )
		{

			if( _baseObject == null )
			{
				return;
			}

			if( String.IsNullOrEmpty( _property ) )
			{
				return;
			}

			_Notes = TNote.GetList( _baseObject, _property );

			// Read-only output lists newest first; editable output lists oldest first.
			if( IsReadOnly )
			{
				_Notes.Sort( ( a, b ) => b.DateAdded.CompareTo( a.DateAdded ) );
			}
			else
			{
				_Notes.Sort( ( a, b ) => a.DateAdded.CompareTo( b.DateAdded ) );
			}
			string flipperText = "";

			if( _Notes.Count > 0 )
			{
				string user;
				string userMod;
				if( plainText )
				{
					//if any of the notes has markdown format, use the markdown text
					bool hasMOd = _Notes.FindAll( o => !String.IsNullOrEmpty( o.Notes_Formatted ) ).Count > 0;
					for( int i = 0; i < _Notes.Count; i++ )
					{
						string notesOne = "";

						//add timestamp if called for
						if( Settings.General.UseTimestampOnNotesAndDescription )
						{
							user = TUser.GetUserName( _Notes[i].AddedUserID, "unknown" );
							notesOne += _Notes[i].DateAdded.ToString() + " - Created by " + user + System.Environment.NewLine;
						}

						//use the markdown for the plain text
						if( hasMOd && !String.IsNullOrEmpty( _Notes[i].Notes_Formatted ) )
						{
							notesOne += MarkdownParser.GetPlainText( _Notes[i].Notes_Formatted ) + System.Environment.NewLine;
						}
						else
						{
							notesOne += TParseFunctions.GetPlainText( _Notes[i].Notes, TParseFunctions.ePlainTextFormatting.PreserveFormatting ) + System.Environment.NewLine;
						}

						_htmlNotes += notesOne;
					}
					// Returning here skips the HTML wrapper and leaves _FlipperText unassigned.
					return;
				}

				_htmlNotes = "";

				if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora )
				{
					_htmlNotes = timeStampCSSGarrora;
				}
				_htmlNotes += "<div>";

				// Reassigned on every read-only iteration, so a note never carries over the
				// previous note's header.
				string flipperNote = "";
				for( int i = 0; i < _Notes.Count; i++ )
				{
					if( IsReadOnly )
					{
						string timeStampHTML = ( string )tableHTML.Clone();
						timeStampHTML = timeStampHTML.Replace( "#STYLE", "timestamp" );

						if( _Notes[i].ModifiedUserID > 0 )
						{
							user = TUser.GetUserName( _Notes[i].AddedUserID, "unknown" );
							userMod = TUser.GetUserName( _Notes[i].ModifiedUserID, "unknown" );

							timeStampHTML = timeStampHTML.Replace("#TIMESTAMP", "<span class=\"timestampStyle\">" + _Notes[i].DateAdded.ToString() + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + " | Modified by " + System.Net.WebUtility.HtmlEncode( userMod ) + "</span>");
							string NewLine = i == 0 ? "" : System.Environment.NewLine;
							flipperNote = string.Format( "**{0} | Modified by {1}**{2}", NewLine + _Notes[i].DateAdded.ToString() + " - Created by " + user, userMod, System.Environment.NewLine );
						}
						else
						{
							user = TUser.GetUserName( _Notes[i].AddedUserID, "unknown" );
							timeStampHTML = timeStampHTML.Replace("#TIMESTAMP", "<span class=\"timestampStyle\">" + _Notes[i].DateAdded.ToString() + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + "</span>" );
							string NewLine = i == 0 ? "" : System.Environment.NewLine;
							flipperNote = string.Format( "**{0}**{1}", NewLine + _Notes[i].DateAdded.ToString() + " - Created by " + user, System.Environment.NewLine );
						}
						timeStampHTML = timeStampHTML.Replace( "#NOTE", _Notes[i].Notes );

						// Edit and Delete links, and their [CMD:E:id/] and [CMD:D:id/] tokens, are
						// emitted only when the major flavour is Garrora and showEditButton is
						// true.
						if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora && showEditButton )
						{
							timeStampHTML = timeStampHTML + EDIT_COMMAND + _Notes[i].ID.ToString( ) + "\"><span class=\"hyperlink\">Edit</span></a>&nbsp;&nbsp;";
							timeStampHTML = timeStampHTML + DELETE_COMMAND + _Notes[i].ID.ToString( ) + "\"><span class=\"hyperlink\">Delete</span></a>";
						}

						timeStampHTML += "<br />";
						timeStampHTML += "<br />";

						_htmlNotes += timeStampHTML;

						flipperText += flipperNote;
						// Unlike BuildRemote5Notes, this path appends the formatted text even when
						// it is empty, so such a note still contributes its header and a newline.
						flipperText += _Notes[i].Notes_Formatted;
						flipperText += System.Environment.NewLine;
						if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora && showEditButton )
						{
							flipperText = flipperText + "[CMD:E:" + _Notes[i].ID.ToString( ) + "/]";
							flipperText = flipperText + "[CMD:D:" + _Notes[i].ID.ToString( ) + "/]";
							flipperText += System.Environment.NewLine;
						}
					}
					else
					{
						// Editable mode adds no timestamp or links; each body goes in its own div,
						// and its formatted text follows in the markdown string.
						_htmlNotes += "<div>";
						_htmlNotes += _Notes[i].Notes;
						_htmlNotes += "</div>";

						flipperText += _Notes[i].Notes_Formatted;
						flipperText += System.Environment.NewLine;
					}
				}
				_htmlNotes += "</div>";
				_FlipperText = flipperText;
			}
		}

		/// <summary>
		/// Always orders notes oldest first and never fills _FlipperText; plain-text mode matches
		/// Buildnotes.
		/// </summary>
		private void BuildRemotenotes( bool plainText )
		{

			if( _baseObject == null )
			{
				return;
			}

			if( String.IsNullOrEmpty( _property ) )
			{
				return;
			}

			_Notes = TNote.GetList( _baseObject, _property );
			_Notes.Sort( ( a, b ) => a.DateAdded.CompareTo( b.DateAdded ) );

			if( _Notes.Count > 0 )
			{
				string user;
				string userMod;
				if( plainText )
				{
					//if any of the notes has markdown format, use the markdown text
					bool hasMOd = _Notes.FindAll( o => !String.IsNullOrEmpty( o.Notes_Formatted ) ).Count > 0;
					for( int i = 0; i < _Notes.Count; i++ )
					{
						string notesOne = "";

						//add timestamp if called for
						if( Settings.General.UseTimestampOnNotesAndDescription )
						{
							user = TUser.GetUserName( _Notes[i].AddedUserID, "unknown" );
							notesOne += _Notes[i].DateAdded.ToString() + " - Created by " + user + System.Environment.NewLine;
						}

						//use the markdown for the plain text
						if( hasMOd && !String.IsNullOrEmpty( _Notes[i].Notes_Formatted ) )
						{
							notesOne += MarkdownParser.GetPlainText( _Notes[i].Notes_Formatted ) + System.Environment.NewLine;
						}
						else
						{
							notesOne += TParseFunctions.GetPlainText( _Notes[i].Notes, TParseFunctions.ePlainTextFormatting.PreserveFormatting ) + System.Environment.NewLine;
						}

						_htmlNotes += notesOne;
					}
					return;
				}

				_htmlNotes = "";

				if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora )
				{
					// This path uses timeStampCSS, not the Garrora variant, even though the
					// condition checks the Garrora flavour.
					_htmlNotes = timeStampCSS;
				}
				_htmlNotes += "<div>";
				for( int i = 0; i < _Notes.Count; i++ )
				{
					if( IsReadOnly )
					{
						string timeStampHTML = ( string ) tableHTML.Clone( );
						timeStampHTML = timeStampHTML.Replace( "#STYLE", "timestamp" );

						if( _Notes[i].ModifiedUserID > 0 )
						{
							user = TUser.GetUserName( _Notes[i].AddedUserID, "unknown" );
							userMod = TUser.GetUserName( _Notes[i].ModifiedUserID, "unknown" );
							timeStampHTML = timeStampHTML.Replace( "#TIMESTAMP", "<span class=\"timestampStyle\">" +_Notes[i].DateAdded.ToString() + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + " | Modified by " + System.Net.WebUtility.HtmlEncode( userMod ) + "</span>" );
						}
						else
						{
							user = TUser.GetUserName(_Notes[i].AddedUserID, "unknown");
							timeStampHTML = timeStampHTML.Replace("#TIMESTAMP", "<span class=\"timestampStyle\">" + _Notes[i].DateAdded.ToString() + " -  Created by " + System.Net.WebUtility.HtmlEncode( user ) + "</span>");
						}
						timeStampHTML = timeStampHTML.Replace( "#NOTE", _Notes[i].Notes );
						// Only one line break is added, and the Edit link, with no Delete link, is
						// placed after it rather than before.
						timeStampHTML += "<br />";
						if( TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora )
						{
							timeStampHTML = timeStampHTML + EDIT_COMMAND + _Notes[i].ID.ToString( ) + "\"><span class=\"hyperlink\">Edit</span></a>";
						}

						_htmlNotes += timeStampHTML;
					}
					else
					{
						_htmlNotes += "<div>";
						_htmlNotes += _Notes[i].Notes;
						_htmlNotes += "</div>";
					}
				}
				_htmlNotes += "</div>";
			}
		}
	}
}
