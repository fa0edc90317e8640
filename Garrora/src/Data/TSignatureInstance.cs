/*
 * Records one placement of a stored signature against a foreign record, identified by a table name
 * and row ID, and saves it through the TBase update and load hooks. On the first real save,
 * CheckData gets an MD5 hash of the foreign key, the signature ID and the adding user. Each later
 * read of SignatureImage recomputes that hash and overlays a red "Invalid Signature" mark if it
 * does not match. The list for one foreign record joins in the signature image and contact names,
 * creates instances for signatures that lack one, and orders the result by InstanceDate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Garrora.Interfaces;

namespace Garrora.Data
{
	/// <summary>
	/// Store of images used for user signatures on valuations / estimates / etc.
	/// </summary>
	[SuppressMessage("ReSharper", "ConvertToAutoProperty")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "NotAccessedField.Local")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible")]
	[SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
	[SuppressMessage("ReSharper", "ConvertPropertyToExpressionBody")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
	[System.Runtime.Serialization.DataContract]
	public class TSignatureInstance : TBase, IIsSyncable, Garrora.Interfaces.IAmAListType
	{
		#region Constructors

		/// <summary>
		/// Creates a new entity of object TSignatureInstance
		/// </summary>
		public TSignatureInstance()
			: base()
		{ }

		/// <summary>
		/// Turns history keeping off and then reads the row only when a read option is given and
		/// the ID is positive or below -1, so 0 and -1 give an unsaved instance.
		/// </summary>
		public TSignatureInstance(int id, eReadOptions readOptions)
			: base(id, readOptions)
		{
			_keepHistory = false;
			
			if (readOptions != TBase.eReadOptions.none && (id < -1 || id > 0))
				ReadDatabase();
		}

		#endregion

		#region Custom

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;

		private int _SignatureID;
		private int _OwnerID;
		private bool _Locked;
		private string _CheckData;
		private string _ForeignTable;
		private int _ForeignID;

		/// <summary>
		/// Filled only by PreloadImageData from the joined Signature and Contact columns, so these
		/// stay unset for instances loaded any other way.
		/// </summary>
		private byte[] _ImageData;
		private string _FirstName;
		private string _Surname;
		private string _Salutation;
		private string _FullnameForRemoteSignatures;
		private bool _IsRemoteSignature;

		private DateTime? _InstanceDate;

		[Remote.RemoteFieldListDefinition(name: "Signature Name")]
		public string SignatureName
		{
			// Remote signatures use the joined signature name. Others join salutation, first name
			// and surname with single spaces, and a null part becomes empty, so "Mr", null,
			// "Smith" gives "Mr  Smith" with two spaces.
			get
			{
				//if we are a remote signature, use the Full Name instead
				if (_IsRemoteSignature)
					return _FullnameForRemoteSignatures;
				return $"{_Salutation} {_FirstName} {_Surname}";
			}
		}

	
		/// <summary>
		/// Re-declares the base DateAdded so it can carry the remote field list attribute; reads
		/// and writes go straight to the base value.
		/// </summary>
		[Remote.RemoteFieldListDefinition(name: "Date")]
		public new DateTime DateAdded
		{
			get { return base.DateAdded; }
			set { base.DateAdded = value; }
		}

		public bool IsRemoteSignature
		{
			get { return _IsRemoteSignature; }
			private set { _IsRemoteSignature = value; }
		}

		public TSignature Signature
		{
			get
			{
				// Loads the TSignature once with Active read options. If the record is not found
				// the flag stays false, so this returns null and tries again on the next access.
				if (!Signature_CACHED)
				{
					try
					{
						_Signature = new TSignature(SignatureID, TBase.eReadOptions.Active);
						Signature_CACHED = true;
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{

					}
				}
				return _Signature;
			}
		}

		/// <summary>
		/// Setting this back to false makes the next Signature read reload.
		/// </summary>
		public bool Signature_CACHED = false;
		private TSignature _Signature;

		[System.Runtime.Serialization.DataMember]
		[Remote.RemoteFieldListDefinition(name: "ID")]
		public int SignatureID
		{
			get { return _SignatureID; }
			set
			{
				if (propertyChangeChecks(this, _SignatureID, value, nameof(SignatureID)))
				{
					_SignatureID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int OwnerID
		{
			get { return _OwnerID; }
			set
			{
				if (propertyChangeChecks(this, _OwnerID, value, nameof(OwnerID)))
				{
					_OwnerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Neither LoadDataSpecific nor UpdateSpecific touches this, so it exists only in memory.
		/// </summary>
		public bool IsSendToAll { get; set; }

		[DatabaseFieldName("CheckData")]
		[System.Runtime.Serialization.DataMember]
		public string CheckData
		{
			get { return _CheckData; }
			set
			{
				if (propertyChangeChecks(this, _CheckData, value, nameof(CheckData)))
				{
					_CheckData = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("ForeignTable")]
		[System.Runtime.Serialization.DataMember]
		public string ForeignTable
		{
			get { return _ForeignTable; }
			set
			{
				if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
				{
					_ForeignTable = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		[System.Runtime.Serialization.DataMember]
		public int ForeignID
		{
			get { return _ForeignID; }
			set
			{
				if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
				{
					_ForeignID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		[System.Runtime.Serialization.DataMember]
		public bool Locked
		{
			get { return _Locked; }
			set
			{
				if (propertyChangeChecks(this, _Locked, value, nameof(Locked)))
				{
					_Locked = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Orders the list for a foreign record; for instances created for missing signatures it is
		/// copied from the signature's DateAdded.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public DateTime? InstanceDate
		{
			get { return _InstanceDate; }
			set
			{
				if (propertyChangeChecks(this, _InstanceDate, value, nameof(InstanceDate)))
				{
					_InstanceDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		/// <summary>
		/// Checks wether we have some data in the "SignatureData field, ie is this row a pointer OR does it have
		/// a signature
		/// </summary>
		/// <returns></returns>
		private bool HasData()
		{
			return _ImageData != null && _ImageData.Length > 0;
		}


		/// <summary>
		/// Rebuilds the hash from the current ForeignID, ForeignTable, SignatureID and AddedUserID.
		/// Changing any of these after the first save, or a row with no CheckData, therefore reads
		/// as invalid.
		/// </summary>
		public bool IsHashValid
		{
			get
			{
				return GetHashData() == _CheckData;
			}
		}

		private byte[] GetHash(string inputData)
		{
			using (MD5 hashAlgorithm = MD5.Create())
			{
				return hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(inputData));
			}
		}

		/// <summary>
		/// Joins the four values with no separator and renders the digest as 32 uppercase hex
		/// characters. For example, ForeignID 12, ForeignTable "[Job]", SignatureID 3 and
		/// AddedUserID 7 hash the text "12[Job]37"; a null ForeignTable adds nothing.
		/// </summary>
		private string GetHashData()
		{
			string[] data = new string[] {
			  ForeignID.ToString(),
			  ForeignTable,
			  SignatureID.ToString(),
			  AddedUserID.ToString() };

			string textToHash = "";
			for (int i = 0; i < data.Length; i++)
			{
				textToHash += data[i];
			}

			var bytes = GetHash(textToHash);
			string hashCode = "";
			foreach (byte b in bytes)
			{
				hashCode += b.ToString("X2");
			}

			return hashCode;
		}

		public Bitmap SignatureImage
		{
			get
			{
				// Decodes the bytes once. The flag is set only when data exists, so an instance
				// without image data retries on every read and yields null.
				if (!SignatureImage_CACHED)
				{
					if (_ImageData != null)
					{
						using (MemoryStream ms = new MemoryStream(_ImageData))
						using (Bitmap streamBitmap = new Bitmap(ms))
						{
							//streams and gids don't mix, so create a new image which is clear of streams...
							_SignatureImage = new Bitmap(streamBitmap);
							SignatureImage_CACHED = true;
						}
					}

				}

				// A matching hash returns the cached bitmap itself. Otherwise each call builds a
				// new watermarked copy that the cache never holds.
				if (IsHashValid)
				{
					return _SignatureImage;
				}
				else
				{
					return WatermarkImage(_SignatureImage, "Invalid Signature", Color.FromArgb(128, 255, 0, 0));
				}
			}
		}


		/// <summary>
		/// Returns null for a null image. Otherwise it draws the image on a white 32-bit ARGB
		/// canvas, so transparent areas turn white, writes the text along the top-left to
		/// bottom-right diagonal, and returns a new bitmap after disposing the working copies.
		/// </summary>
		private System.Drawing.Bitmap WatermarkImage(System.Drawing.Bitmap imageToWatermark, string waterMark, Color waterMarkColour)
		{
			if (imageToWatermark == null)
			{
				return null;
			}

			Bitmap bmp = (Bitmap)imageToWatermark.Clone();
			Bitmap rtnBmp = null;
			Font font = null;
			MemoryStream ms = null;

			Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
			Bitmap noalphabmp = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics gfx = Graphics.FromImage(noalphabmp))
			{
				// Gives the diagonal's angle in degrees and half its length. A 200 by 100 image
				// gives atan(0.5), about 26.57 degrees, and about 111.8, so after rotation the
				// point (hyp, 0) lands on the image centre (100, 50).
				double angle = Math.Atan((double)bmp.Height / (double)bmp.Width) * (360.0 / (Math.PI * 2.0));
				double hyp = Math.Sqrt(bmp.Height * bmp.Height + bmp.Width * bmp.Width) / 2.0;

				try
				{
					StringFormat sf = new StringFormat();
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;

					//Font will be the biggest font of Aial style which will fit within the image height and width
					for (int i = 26; i > 0; --i)
					{
						// Tries sizes 26 down to 1 and stops at the first whose rotated box,
						// sin·width + cos·height tall and sin·height + cos·width wide, fits
						// strictly inside the canvas. If none fits, the size 1 font is used.
						font = new Font("Arial", (float)i, FontStyle.Regular);
						SizeF textSize = gfx.MeasureString(waterMark, font, Int32.MaxValue);

						var sin = Math.Sin(angle * Math.PI / 180.0);
						var cos = Math.Cos(angle * Math.PI / 180.0);

						double hTop = sin * textSize.Width;
						double wLeft = cos * textSize.Height;
						double hBottom = sin * textSize.Height;
						double wRight = cos * textSize.Width;

						if (hTop + wLeft < noalphabmp.Height && hBottom + wRight < noalphabmp.Width)
						{
							break;
						}
					}

					// The white fill comes first so transparent pixels show white under the mark.
					gfx.FillRectangle(System.Drawing.Brushes.White, rect);
					gfx.DrawImage(bmp, new Point(0, 0));

					// The passed colour's alpha is replaced with 128; only its RGB counts.
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, waterMarkColour.R, waterMarkColour.G, waterMarkColour.B)))
					{
						gfx.RotateTransform((float)angle);
						gfx.DrawString(waterMark, font, brush, new System.Drawing.Point((int)(hyp), 0), sf);
					}

					// Cloned because noalphabmp is disposed in the finally block.
					rtnBmp = (Bitmap)noalphabmp.Clone();
				}
				finally
				{
					if (bmp != null)
					{
						bmp.Dispose();
					}
					if (ms != null)
					{
						ms.Close();
						ms.Dispose();
					}
					if (font != null)
					{
						font.Dispose();
					}
					if (noalphabmp != null)
					{
						noalphabmp.Dispose();
					}

				}
			}
			return rtnBmp;
		}

		[GarroraReportOptions(true, true, "Signature Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
		public DateTime? SignatureDate
		{
			get
			{
				return _InstanceDate;
			}
		}



		public bool SignatureImage_CACHED = false;
		private Bitmap _SignatureImage;

		/// <summary>
		/// Built from SignatureImage, so a bad hash shows both the red invalid mark and the black
		/// preview mark. Each call returns a new bitmap, or null when there is no image data.
		/// </summary>
		public Bitmap SignatureImageWithWaterMark
		{
			get
			{
				return WatermarkImage(SignatureImage, "Signature Preview", Color.FromArgb(128, 0, 0, 0));
			}
		}

		/// <summary>
		/// No joined columns are read here, so the names and image data stay unset.
		/// </summary>
		public static List<TSignatureInstance> GetList()
		{
			string sqlText = Sql.Format("select * from {0} ",  DatabaseTableName);
			return GetList(sqlText, false);
		}

		/// <summary>
		/// Reads instances for one foreign record with signature data and contact names joined,
		/// then checks them against that record's Signature rows. Each signature without an
		/// instance gets one saved at once, and the list is read again. Quotes in the table name
		/// are doubled first.
		/// </summary>
		public static List<TSignatureInstance> GetList(string ForeignTable, int ForeignID)
		{
			string sqlStuff = Sql.Format(" {!dad}", true, DatabaseTableName);
			string safeForeignTable = ForeignTable?.Replace("'", "''");

			string sql =
				"select SignatureInstance.*,  Signature.SignatureData,Signature.SignatureName, Signature.IsFromRemote, Contact.FirstName as Firstname, Contact.Surname as Surname, Contact.Salutation as Salutation from ((SignatureInstance ";
			sql +=
				" Left join Signature on (Signature.ID = SignatureInstance.SignatureID))";
			sql +=
				" Left join Contact on (Contact.ID = SignatureInstance.OwnerID)) ";
			sql +=
				" where SignatureInstance.ForeignTable='{0}' and SignatureInstance.ForeignID={1} " + sqlStuff;

			var instanceList = GetList(Sql.Format(sql, safeForeignTable, ForeignID), true);

			//figure out how many signatures we have for this Estimate (or wahtever)
			int? actualNumberOfSigs = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from Signature Where ForeignTable='{0}' and ForeignId={1} {!dad}", safeForeignTable, ForeignID));
			if (actualNumberOfSigs != null)
			{
				//if we have missing instances, create them and add them to the list; There can be signatures wait for remote to download...
				var addedMissing = false;
				if (actualNumberOfSigs.Value > 0)
				{
					foreach (var sig in TSignature.GetList(ForeignTable, ForeignID))
					{
						//look for an instance for this guy... if not found, add it
						var instance = instanceList.FindAll(o => o.SignatureID == sig.ID);
						// Any instance with this SignatureID counts as present.
						if (instance.Count == 0)
						{
							//add instance
							var inst = new TSignatureInstance();
							// Add is called before the fields are set, Update afterwards; OwnerID
							// stays 0.
							inst.Add();
							inst.SignatureID = sig.ID;
							inst.ForeignID = ForeignID;
							inst.ForeignTable = ForeignTable;
							inst.InstanceDate = sig.DateAdded;
							inst.Update();
							instanceList.Add(inst);
							addedMissing = true;
						}
					}
					if (addedMissing)
					{
						// Re-reading replaces the bare new instances with rows that carry the
						// joined image and names.
						instanceList = GetList(Sql.Format(sql, safeForeignTable, ForeignID), true);
					}

				}
			}

			// OrderBy is stable and places instances with a null InstanceDate first.
			instanceList = instanceList.OrderBy(i => i.InstanceDate).ToList();
			return instanceList;
		}

		/// <summary>
		/// Builds one instance per row through LoadData, reading the joined columns only when
		/// preLoadImage is true, which needs a query that selects them. A negative limit means no
		/// limit, and GetListEnd runs even on the early empty return.
		/// </summary>
		private static List<TSignatureInstance> GetList(string sqlText, bool preLoadImage = false)
		{
			TSignatureInstance newSignatureInstance = new TSignatureInstance();
			List<TSignatureInstance> li = new List<TSignatureInstance>();

			int limitNumberOfRecords = -1;
			DbContainer dbContainer = new DbContainer();

			try
			{
				dbContainer = GetListStart(sqlText);
				if (dbContainer.dataReader == null )
				{
					return li;
				}

				int count = 0;

				while (dbContainer.dataReader.Read())
				{
					count++;
					newSignatureInstance = new TSignatureInstance();
					newSignatureInstance.LoadData(dbContainer.dataReader);

				
					if (preLoadImage)
						newSignatureInstance.PreloadImageData(dbContainer.dataReader);
				
					li.Add(newSignatureInstance);
					if ((limitNumberOfRecords >= 0) && (count >= limitNumberOfRecords))
					{
						break;
					}

				}
			}
			finally
			{
				GetListEnd(dbContainer);
			}

			return li;
		}

		private void PreloadImageData(DbDataReader dr)
		{
			_ImageData = AssignValue(_ImageData, dr["SignatureData"]);
			_FirstName = AssignValue(_FirstName, dr["Firstname"]);
			_Surname = AssignValue(_Surname, dr["Surname"]);
			_Salutation = AssignValue(_Salutation, dr["Salutation"]);
			_IsRemoteSignature = AssignValue(_IsRemoteSignature, dr["IsFromRemote"]);
			_FullnameForRemoteSignatures = AssignValue(_FullnameForRemoteSignatures, dr["SignatureName"]);
		}

		/// <summary>
		/// Returns queued rows linked to either Job ID. The originator filter is added only when a
		/// GUID is given, with its quotes doubled.
		/// </summary>
		public static List<TSignatureInstance> GetListQueued(int queuedJobID, int originalJobID, string originatorGUID)
		{
			string sqlText;
			if (string.IsNullOrEmpty(originatorGUID))
			{
				sqlText = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID);
			}
			else
			{
				sqlText = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} AND OriginatorDBGUID = '{3}' {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID, originatorGUID.Replace("'", "''"));
			}
			return TBase.GetList<TSignatureInstance>(sqlText, null, null, false, false);
		}


		#endregion

		#region Database methods

		/// <summary>
		/// Deleting archives the row.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Writes only when something changed or a draft is saved, then takes the ID and version
		/// back from DoUpdate.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList DataArray = new ArrayList();
			int versionNumber = VersionNumber;

			if (SomethingChanged | isDraft)
			{

				DataArray.Add(new columnInfo("SignatureID", SignatureID));
				DataArray.Add(new columnInfo("OwnerID", OwnerID));
				DataArray.Add(new columnInfo("ForeignTable", ForeignTable));
				DataArray.Add(new columnInfo("ForeignID", ForeignID));
				DataArray.Add(new columnInfo("Locked", Locked));
				DataArray.Add(new columnInfo("InstanceDate", InstanceDate));

				// The hash is made once, on the first non-draft save with empty CheckData, and is
				// never rewritten afterwards.
				if (String.IsNullOrEmpty(_CheckData) && !isDraft)
				{
					//generate hash data and save the hash code in the DB
					_CheckData = GetHashData();
					DataArray.Add(new columnInfo("CheckData", CheckData));
				}

				ID = DoUpdate(DataArray, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
			}

			
		}

		
		/// <summary>
		/// Sets fields directly, bypassing change checks; a missing column goes to
		/// MissingColumnError.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_SignatureID = AssignValue(_SignatureID, dr["SignatureID"]);
				_OwnerID = AssignValue(_OwnerID, dr["OwnerID"]);
				_CheckData = AssignValue(_CheckData, dr["CheckData"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_Locked = AssignValue(_Locked, dr["Locked"]);
				_InstanceDate = AssignValue(_InstanceDate, dr["InstanceDate"]);
			}
			catch (IndexOutOfRangeException exc)
			{
				MissingColumnError(DatabaseTableName, exc.Message);
			}
		}

		#endregion

		#region Non-Database methods


		/// <summary>
		/// Disposes the cached bitmap; watermarked copies handed out are not tracked.
		/// </summary>
		public override void Dispose()
		{
			if (_SignatureImage != null)
			{
				_SignatureImage.Dispose();
			}
			base.Dispose();
		}

		#endregion

		#region Database statics

		/// <summary>
		/// Looked up from the type metadata when the class is first used.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSignatureInstance)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TSignatureInstance)].FriendlyName;

		#endregion

		
	}
}
