/*
 * Fills the database with randomly generated demo records: product locations, vehicles,
 * categories, products with batch links, companies with addresses and contacts, loose contacts,
 * jobs with items and engineer planning, invoices, equipment and notes. Each public Create* entry
 * point builds records through the data classes' Add, property sets and Update, usually marking
 * them IsDemo. Several of them read existing rows back through small SQL helpers that each return
 * one ID chosen by a random ordering. That means jobs need companies, addresses and staff contacts
 * to exist first, equipment needs company addresses, and notes need jobs or equipment. Text comes
 * from static pickers over fixed lists, driven by the two shared static generators r and random,
 * and long loops call Application.DoEvents so the WinForms message queue keeps being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Core.Exceptions;
using System.Windows.Forms;

namespace Garrora.Dev
{
	/// <summary>
	/// Holds only static members, so callers use it without creating an instance and every call
	/// shares the two Random fields.
	/// </summary>
	public class DemoData
	{
		/// <summary>
		/// Drives the job, invoice, company, contact and prefix draws; the name, postcode, code and
		/// list pickers draw from the separate static field r instead.
		/// </summary>
		static Random random = new Random();
		
		public static void EmptyDemoProductStuff()
		{
		}

		public static void EmptyDemoJobStuff()
		{
		}

		/// <summary>
		/// The order matters: CreateDemoProductItems reads the location and category lists and
		/// indexes into them at random, so both must already hold rows. With an empty category
		/// list, r.Next(0) returns 0 and cats[0] throws ArgumentOutOfRangeException, which nothing
		/// here catches.
		/// </summary>
		public static void CreateDemoProducts(int products)
		{
			CreateDemoProductLocations();
			CreateDemoProductCategorys();
			CreateDemoProductItems(products);
		}

		/// <summary>
		/// Saves one demo category under parentID, where 0 makes it a root, and returns the ID read
		/// after Update so callers can nest further categories beneath it.
		/// </summary>
		private static int CreateCat(string description, int parentID)
		{
			TProductCategory pc = new TProductCategory();
			pc.Add();
			pc.IsDemo = true;
			pc.Description = description;
			pc.ParentID = parentID;
			pc.Update();
			return  pc.ID;
		}


		/// <summary>
		/// Builds a fixed tree of 30 categories by reusing parentID: one is a root with two to four
		/// and five under it; six to nine sit under five; ten to twelth sit under nine. Then
		/// thirteen and fourteen are roots, and fiveteen, sixteen and seventeen form a chain under
		/// fourteen.
		/// </summary>
		private static void CreateDemoProductCategorys()
		{
			int parentID = CreateCat("one", 0);
			CreateCat("two", parentID);
			CreateCat("three", parentID);
			CreateCat("four", parentID);
			parentID = CreateCat("five", parentID);
			CreateCat("six", parentID);
			CreateCat("seven", parentID);
			CreateCat("eight", parentID);
			parentID = CreateCat("nine", parentID);
			CreateCat("ten", parentID);
			CreateCat("eleven", parentID);
			CreateCat("twelth", parentID);
			// Assigning parentID here and on the next line makes fourteen, not thirteen, the
			// parent of the chain that follows.
			parentID = CreateCat("thirteen", 0);
			parentID = CreateCat("fourteen", 0);
			parentID = CreateCat("fiveteen", parentID);
			parentID = CreateCat("sixteen", parentID);
			parentID = CreateCat("seventeen", parentID);
			// These four roots pass 0 directly, so parentID still holds seventeen's ID and twenty
			// two is created under seventeen.
			CreateCat("eighteen", 0);
			CreateCat("nineteen", 0);
			CreateCat("twenty", 0);
			CreateCat("twenty one", 0);
			parentID = CreateCat("twenty two", parentID);
			CreateCat("twenty three", parentID);
			CreateCat("twenty four", parentID);
			CreateCat("twenty five", parentID);
			CreateCat("twenty six", parentID);
			// Twenty seven hangs under twenty two, and the last three categories hang under twenty
			// seven, so the tree ends five levels deep.
			parentID = CreateCat("twenty seven", parentID);
			CreateCat("twenty eight", parentID);
			CreateCat("twenty nine", parentID);
			CreateCat("thirty", parentID);
		}

		private static void DoGoogleStuff()
		{
			
		}

		/// <summary>
		/// Convenience overload for a location with no foreign link; it passes an empty table name,
		/// which the full overload treats as "no link".
		/// </summary>
		private static int CreateLoc(string description, int parentID)
		{
			return CreateLoc(description, parentID, "", 0);
		}
		/// <summary>
		/// Saves one demo location and returns its ID. The foreign table and ID are only written
		/// when the table name is non-empty, so with an empty name foreignID is ignored even if it
		/// is non-zero.
		/// </summary>
		private static int CreateLoc(string description, int parentID, string foreignTable, int foreignID)
		{
			TProductLocation l = new TProductLocation();
			l.Add();
			l.Description = description;
			l.ParentID = parentID;

			if (foreignTable != "")
			{
				l.ForeignTable = foreignTable;
				l.ForeignID = foreignID;
			}
			l.IsDemo = true;
			l.Update();
			return l.ID;
		}


		/// <summary>
		/// Creates five root shelves, two root warehouses, and three vans and three cars as
		/// vehicles. Only the vans then get location rows linked back to their vehicle record
		/// through ForeignTable and ForeignID; the cars are saved as vehicles only.
		/// </summary>
		private static void CreateDemoProductLocations()
		{
			int parentID = 0;
			CreateLoc("Shelf 1", parentID);
			CreateLoc("Shelf 2", parentID);
			CreateLoc("Shelf 3", parentID);
			CreateLoc("Shelf 4", parentID);
			CreateLoc("Shelf 5", parentID);
			int warehouse2 = CreateLoc("Warehouse 2", 0);
			int warehouse3 = CreateLoc("Warehouse 3", 0);

			int van1 = CreateVehicle("Van 1");
			int van2 = CreateVehicle("Van 2");
			int van3 = CreateVehicle("Van 3");

			int car1 = CreateVehicle("Car 1");
			int car2 = CreateVehicle("Car 2");
			int car3 = CreateVehicle("Car 3");

			parentID = 0;
			// Each van location uses TVehicle.DatabaseTableName with that van's ID, so it points
			// at the vehicle row saved just above it.
			CreateLoc("Van 1", parentID, TVehicle.DatabaseTableName, van1);
			CreateLoc("Van 2", parentID, TVehicle.DatabaseTableName, van2);
			CreateLoc("Van 3", parentID, TVehicle.DatabaseTableName, van3);
		}

		/// <summary>
		/// Saves one demo vehicle with a random registration and returns its ID for linking from a
		/// location.
		/// </summary>
		private static int CreateVehicle(string name)
		{
			TVehicle v=new TVehicle();
			// This local generator hides the static field of the same name for the two date draws
			// below. Next(360) yields 0 to 359, so both due dates fall between today and 359 days
			// ahead.
			Random random = new Random();
			v.Add();
			v.Registration= RandomRegistration();
			v.MOTDue = System.DateTime.Now.AddDays(random.Next(360));
			v.ServiceDue = System.DateTime.Now.AddDays(random.Next(360));
			v.IsDemo=true;
			v.Update();
			return v.ID;
		}

		/// <summary>
		/// Builds a registration shaped like two letters, a 5 or a 0, one digit, a space and three
		/// letters, for example "KD05 QRT". All draws come from the static field r.
		/// </summary>
		private static string RandomRegistration()
		{
			string registration = "";
			registration += GetRandomUpperCaseCharacter().ToString();
			registration += GetRandomUpperCaseCharacter().ToString();
			if (r.Next(2) == 0)
				registration += "5";
			else
				registration += "0";
			registration += GetRandomNumber().ToString();
			registration += " ";
			registration += GetRandomUpperCaseCharacter().ToString();
			registration += GetRandomUpperCaseCharacter().ToString();
			registration += GetRandomUpperCaseCharacter().ToString();

			return registration;
		}

		/// <summary>
		/// Concatenates 0 to 4 random letters and then 0 to 4 random digits, for example 2 and 3
		/// giving "QX481". Both counts can be 0, which yields an empty code.
		/// </summary>
		private static string RandomProductCode()
		{
			string productCode = "";
			// The local r hides the static field only for the two length draws; the characters
			// themselves come from the static r inside the helper methods.
			Random  r = new Random();
			int numberOfLetters = r.Next(5);
			int numberOfNumbers = r.Next(5);
			for(int i = 0 ; i < numberOfLetters; i++)
				productCode += GetRandomUpperCaseCharacter().ToString();

			for(int i = 0 ; i < numberOfNumbers; i++)
				productCode += GetRandomNumber().ToString();

			return productCode;
		}		


		/// <summary>
		/// Creates number demo products, each in a random category and linked to at least one
		/// random leaf location through a numbered batch.
		/// </summary>
		private static void CreateDemoProductItems(int number)
		{
			List<TProductLocation> locations = TProductLocation.GetList();
			// Keeps only locations with no children, so stock lands on leaf locations such as
			// shelves and vans rather than on parent nodes. An empty result makes the random index
			// in createBatchLocationLink throw.
			locations = locations.FindAll(o => !o.HasChildren);
			List<TProductCategory> cats = TProductCategory.GetList();
			int batchCount = 0;

			// The counter starts at 1 so the descriptions run from "Product one" upward; see
			// GetNumber.
			for(int i = 1; i <= number; i++)
			{
				try
				{
					TProduct product = new TProduct();
					// Locking is turned off before Add for this bulk insert.
					product.UseLockingForThisObject = false;
					product.Add(false);
					// For example, i = 12 gives the description "Product one-two".
					product.Description = "Product " + GetNumber(i);
					product.ProductCode = RandomProductCode();
					product.ProductCategoryID = cats[r.Next(cats.Count)].ID;
					product.IsDemo = true;
					// Next(10, 100) excludes 100, so the base price is a whole amount from 10 to
					// 99.
					product.BasePrice = (decimal)r.Next(10, 100);
					product.FixedSellingPrice = false;
					// Four of the five possible draws (1 to 4) give a zero markup. The remaining
					// draw of 0 gives Next(0, 50) + 1, which is 1 to 50.
					if (random.Next(5) > 0)
					{
						product.Markup = 0;
					}
					else
					{
						product.Markup = r.Next(0, 50) + 1;
					}


					product.Update();
					// The ID is read after Update because each batch link below needs the saved
					// product's ID.
					int id = product.ID;
					do
					{
						// batchCount is pre-incremented and never reset, so batch numbers keep
						// rising across all products: "Batch number one", then "two", and so on.
						createBatchLocationLink(locations, id, ++batchCount);
					} while (r.Next(1) > 0);

				}
				catch(GarroraKeyViolation)
				{
					// if we get a key violation try again
					i--;
				}

			}
			
		}

		/// <summary>
		/// Builds a TBatchLocationLink that ties productID to one random location from ll with
		/// quantity 0 to 24. i becomes a spelled-out batch number, so 12 gives "Batch number
		/// one-two".
		/// </summary>
		private static void createBatchLocationLink(List<TProductLocation> ll, int productID, int i)
		{
			int locationID = ll[r.Next(ll.Count)].ID;
			string batchNumber = "Batch number " + GetNumber(i);
			decimal quantity = r.Next(25);
			TBatchLocationLink bll = new TBatchLocationLink(productID, locationID, batchNumber, quantity);
		}

		/// <summary>
		/// Returns a random contact ID among contacts whose ContactLink grouping matches an address
		/// owned by the company whose ID sits in the COMPANY_ID global setting. Sql.Format fills in
		/// the bracketed and braced tokens, and the first value of the randomly ordered result is
		/// returned.
		/// </summary>
		private static int GetRandomStaffID()
		{

			string sql = "";
			sql += "select Contact.id from Contact, ContactLink, address ";
			sql += "where ContactLink.AddressGrouping = address.Grouping ";
			sql += "and ContactLink.ContactID = Contact.ID ";
			sql += "and address.ForeignTable = '[Company]' ";
			sql += "and address.ForeignID = (select value from GlobalSetting where [Key] = 'COMPANY_ID') ";
			sql += "order by {Random[Contact]} ";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}
		private static int GetRandomContactLinkID()
		{
			
			string sql = "";
			int ownerCompanyID = TOwnerCompany.GetID();
			sql += "select top 1 ContactLink.id from ContactLink, AddressLink ";
			sql += "where AddressLink.ForeignTable = '[Company]' ";
			sql += "and AddressLink.ForeignID = {0} ";
			sql += "and ContactLink.AddressID = AddressLink.AddressID ";
			sql += "order by {Random[ContactLink]} ";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql, ownerCompanyID)).Value;
		}

		/// <summary>
		/// Picks one Address ID where CurrentVersion is non-zero, as the first row of a random
		/// ordering; the {!dad} token is left for Sql.Format.
		/// </summary>
		private static int GetRandomAddressID()
		{
			string sql = "select top 1 id from Address WHERE CurrentVersion <> 0 {!dad} order by {Random}";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}

		/// <summary>
		/// Same random pick as GetRandomAddressID, applied to the Job table; used to attach notes
		/// to jobs.
		/// </summary>
		private static int GetRandomJobID()
		{
			string sql = "select top 1 id from Job WHERE CurrentVersion <> 0 {!dad} order by {Random}";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}

		/// <summary>
		/// Same random pick, applied to the Equipment table; used by the equipment branch of
		/// CreateDemoNote.
		/// </summary>
		private static int GetRandomEquipmentID()
		{
			string sql = "select top 1 id from Equipment WHERE CurrentVersion <> 0 {!dad} order by {Random}";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}

		/// <summary>
		/// Returns an address grouping rather than an ID. With companyOnly set, only addresses
		/// whose ForeignTable is '[Company]' qualify, which keeps demo equipment attached to
		/// company addresses.
		/// </summary>
		private static int GetRandomAddressGrouping(bool companyOnly)
		{
			if (companyOnly)
			{
				string sql = "select top 1 grouping from Address WHERE CurrentVersion <> 0 {!dad} and ForeignTable = '[Company]' order by {Random}";
				return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
			}
			else
			{
				string sql = "select top 1 grouping from Address WHERE CurrentVersion <> 0 {!dad} order by {Random}";
				return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
			}
		}

		/// <summary>
		/// Same random pick, applied to Company; job creation and the long-notes step of
		/// CreateDemoCompanies read companies through it.
		/// </summary>
		private static int GetRandomCompanyID()
		{
			string sql = "select top 1 id from Company WHERE CurrentVersion <> 0 {!dad} order by {Random}";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}

		private static int GetRandomProductID()
		{
			string sql = "select top 1 id from Product WHERE CurrentVersion <> 0 {!dad} order by {Random}";
			return Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;
		}

		/// <summary>
		/// Walks every company and every one of its addresses. For each address, four draws in five
		/// (Next(5) of 1 to 4) create a run of draft demo invoices dated today.
		/// </summary>
		public static void CreateDemoInvoices()
		{
			int itemNumbers = 5;
			bool Draft = true;
			TAddress a = new TAddress();

			List<TCompany> l = TCompany.GetList();

			for (int i = 0 ;i < l.Count; i++)
			{
				for(int j = 0; j < l[i].Addresses .Count; j ++)
				{
					if (random.Next(5) > 0)
					{
						// The do-while always saves at least one invoice and repeats while Next(5)
						// is non-zero, so a selected address gets on average five invoices (1 / (1
						// - 4/5)).
						do  
						{
							TInvoice invoice = new TInvoice();
							invoice.Add(Draft);
							invoice.IsDemo = true;
							invoice.InvoiceDate = System.DateTime.Today;
							System.DateTime dueDate = System.DateTime.Now;
							dueDate = dueDate.AddDays(random.Next(20));
							dueDate = dueDate.AddDays(random.Next(3));
							invoice.Update();
							int invoiceID = invoice.ID;
							// DoEvents processes pending window messages between saves so the UI
							// keeps repainting during a long run.
							System.Windows.Forms.Application.DoEvents();

						} while(random.Next(itemNumbers) > 0);

					}
				}


			}
		}

		/// <summary>
		/// Creates numberToCreate draft demo jobs, each with random dates, references, optional
		/// location and prefix, one or more job items, and at least one engineer planning entry.
		/// This needs existing companies, addresses and staff contacts for the random ID lookups.
		/// </summary>
		public static void CreateDemoJobs(int numberToCreate)
		{
			int itemNumbers = 5;
			bool Draft = true;
			TAddress a = new TAddress();

			for (int i = 0 ; i < numberToCreate ; i++)
			{
				TCompany company = new TCompany(GetRandomCompanyID(), TBase.eReadOptions.Active);
				TJob job = new TJob();
				// Privilege checks are turned off for the job before Add.
				job.UsePrivilegesForThisObject = false;
				job.Add(Draft);
				job.IsDemo = true;
				// JobNumber is read after Add, so the title is "Job " followed by whatever number
				// Add gave the new job.
				job.Title = "Job " + job.JobNumber.ToString();
				System.DateTime startDate = System.DateTime.Now;
				// The start falls 0 to 19 days from now, and the end falls 0 to 3999 minutes (just
				// under 67 hours) after the start.
				startDate = startDate.AddDays(random.Next(20));
				System.DateTime endDate = startDate.AddMinutes(random.Next(4000));

				job.StartDate = startDate;
				job.EndDate =  endDate;
				// Next(200) - 200 ranges from -200 to -1, so the call date is always 1 to 200
				// hours in the past.
				job.CallDate =  System.DateTime.Now.AddHours(random.Next(200) - 200);
				job.OrderRef = "order ref " + random.Next(1000).ToString();
				job.JobRef = "ref " + random.Next(1000).ToString();
				// Half the jobs get a location address, read with AnyButDraft so the chosen row is
				// loaded before its ID is taken.
				if (random.Next(2) == 1)
				{
					job.LocationAddressID = new TAddress(GetRandomAddressID(), TBase.eReadOptions.AnyButDraft).ID;
				}


				// One job in three gets a prefix; of those, one in three is a single letter and
				// the rest are two letters, for example "K" or "KB".
				if (random.Next(3) == 0)
				{
					if (random.Next(3) == 0)
						job.Prefix = RandomPrefix();
					else
						job.Prefix = RandomPrefix() + RandomPrefix();
				}

				// Half the jobs get exactly one item. The rest enter a do-while that adds one item
				// and continues while Next(5) is non-zero, averaging five items.
				if (random.Next(2) == 1)
					AddJobItem(job);
				else
				{
					do
					{
						AddJobItem(job);
						System.Windows.Forms.Application.DoEvents();

					}while(random.Next(itemNumbers) > 0);
				}
				// The job is saved only after all its items are added; its ID is then read so the
				// planning rows can reference it.
				job.Update();
				int jobID =job.ID;

				// At least one planning row is saved, and another follows while percent(20) holds
				// (21 draws in 100). Each row links to the job through ForeignTable and ForeignID
				// and to a random staff contact.
				do
				{
					TEngineerPlanning ep = new TEngineerPlanning();

					ep.Add();
					ep.IsDemo = true;
					ep.ForeignID = jobID;
					ep.ForeignTable = TJob.DatabaseTableName;
					ep.ContactID = GetRandomStaffID();
					// The planning start is 0 to 999 minutes after the job start, and the end is 0
					// to 999 minutes before the job end.
					ep.StartDate =  startDate.AddMinutes(random.Next(1000));
					ep.EndDate =  endDate.AddMinutes(random.Next(1000) * -1);
					ep.Update();

				}while(percent(20));
				System.Windows.Forms.Application.DoEvents();
			}
		}

		/// <summary>
		/// Builds one demo item for job j and appends it to j.JobItems_IncludingDeleted. The item
		/// is not updated here; CreateDemoJobs calls job.Update after all items are added.
		/// </summary>
		private static void AddJobItem(TJob j)
		{
			TJobItem jobItem = new TJobItem(j);
			jobItem.Add();
			jobItem.IsDemo=true;
			jobItem.ItemType = RandomItemType();
			// Next(30) - 15 spans -15 to 14, so the item date falls within about two weeks either
			// side of today.
			jobItem.ItemDate = System.DateTime.Now.AddDays(random.Next(30) - 15);
			if (jobItem.ItemType == eItemType.Time)
			{
				// Only Time items get times: the start is 0 to 999 hours ahead, and the end is 1
				// to 11 hours after it.
				jobItem.StartTime = System.DateTime.Now.AddHours(random.Next(1000));
				jobItem.EndTime = jobItem.StartTime.AddHours(random.Next(11) + 1 );
			}
			// Casting to decimal before dividing keeps the pence, so a draw of 1234 gives 12.34;
			// prices range from 0.00 to 99.99.
			jobItem.Price = (decimal)random.Next(0, 10000) / 100;
			// Of the three types, only Time items get a contact, drawn from the owner company's
			// staff; Misc and Material items leave ContactID unset.
			switch (jobItem.ItemType)
			{
				case eItemType.Misc:
					break;
				case eItemType.Material:
					break;
				case eItemType.Time:
					jobItem.ContactID = GetRandomStaffID();
					break;
			}
			jobItem.JobID = j.ID;
			// One item in ten gets a markup from -10 to 9, because the upper bound of Next is
			// exclusive.
			if (random.Next(10) == 0)
				jobItem.Markup = random.Next(-10, 10);
			// Half the items get quantity 1 to 4; the rest get 1.
			if (random.Next(2) == 0)
				jobItem.Quantity = random.Next(1, 5);
			else
				jobItem.Quantity = 1;
            j.JobItems_IncludingDeleted.Add(jobItem);
		}

		/// <summary>
		/// 65 is 'A' and Next(26) adds 0 to 25, so the prefix is one letter from 'A' to 'Z'.
		/// </summary>
		private static string RandomPrefix()
		{
			//just stick to alphabet for now
			return ((char)(65+random.Next(26))).ToString();			
		}

		/// <summary>
		/// Maps a draw of 0, 1 or 2 to Misc, Material or Time with equal odds. Unknown is only the
		/// starting value, because each of the three possible draws overwrites it.
		/// </summary>
		private static eItemType RandomItemType()
		{
			int n = random.Next(3);
			eItemType ret = eItemType.Unknown;
			switch (n)
			{
				case 0:
					ret = eItemType.Misc;
					break;
				case 1:
					ret = eItemType.Material;
					break;
				case 2:
					ret = eItemType.Time;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Adds an address to c and fills it according to its role. The main flag is checked first,
		/// so an address that is both main and invoice gets the head-office text. Neither flag
		/// gives a bare branch address with no country code. createNumber is spelled out through
		/// GetNumber to make the lines distinct per company.
		/// </summary>
		private static TAddress CreateCompanyAddress(TCompany c, bool main, bool invoice, int createNumber)
		{
			TAddress a  = c.AddAddress();
			a.MainAddress = main;
			a.InvoiceAddress = invoice;
			a.IsDemo = true;
			a.CompanyID = c.ID;
			if (main)
			{
				a.Description = "Head office address";
				a.Line1 = GetNumber(createNumber) + " Line1";
				a.Line2 = GetNumber(createNumber) + " Line2";
				a.Town = GetNumber(createNumber) + " Town";
				a.CountryCode = "GB";
				a.Postcode = RandomPostcode();
				a.Telephone = "0898 696969";
				// The web and email domains come from DisplayName in lower case with spaces
				// removed, so "Blue Sky Ltd" gives "blueskyltd.com".
				a.URL = "http://www." + c.DisplayName.ToLower().Replace(" ","") + ".com";
				a.EmailAddress = "info@" + c.DisplayName.ToLower().Replace(" ","") + ".com";
			}
			else if(invoice)
			{
				a.Description = "Invoice address";
				a.Line1 = GetNumber(createNumber) + " Line1";
				a.Line2 = GetNumber(createNumber) + " Line2";
				a.Town = GetNumber(createNumber) + " Town";
				a.CountryCode = "GB";
				a.Postcode = RandomPostcode();
				a.Telephone = "0898 696969";
				a.URL = "http://www." + c.DisplayName.ToLower().Replace(" ","") + ".com";
				a.EmailAddress = "info@" + c.DisplayName.ToLower().Replace(" ","") + ".com";
			}
			else
			{
				a.Description = "extra brach address";
				a.Line1 = "Line1";
				a.Line2 = "Line2";
				a.Town = "Town";
				a.Postcode = RandomPostcode();
			}
			return a;
		}

		/// <summary>
		/// Adds a demo company that is half the time a person (with a random title, first name and
		/// surname) and otherwise a named company. It also flips independent coin tosses for the
		/// customer and supplier flags and fills the main address. The company is not updated here;
		/// the caller saves it.
		/// </summary>
		private static TCompany CreateDemoCompany(int createNumber)
		{
			TCompany c = new TCompany();
			c.Add();
			c.IsDemo = true;
			if (random.Next(2) == 1)
			{
				c.Type = TCompany.eCompanyType.Person;
				if (random.Next(2) == 0)
				{
					c.Salutation = "Mrs" ;
					c.FirstName = RandomFemaleName();
				}
				else
				{
					c.Salutation = "Mr" ;
					c.FirstName = RandomMaleName();
				}
				c.Surname = RandomSurname();
			}
			else
				c.CompanyName  = RandomCompany(createNumber);
			if (random.Next(2) == 1)
			{
				c.Customer = true;
			}
			if (random.Next(2) == 1)
			{
				c.Supplier = true;
			}
			// Fills c.MainAddress in place; the domain rule is the same as in
			// CreateCompanyAddress.
			TAddress a = c.MainAddress;
			a.Description = "Head office address";
			a.Line1 = GetNumber(createNumber) + " Line1";
			a.Line2 = GetNumber(createNumber) + " Line2";
			a.Town = GetNumber(createNumber) + " Town";
			a.CountryCode = "GB";
			a.Postcode = RandomPostcode();
			a.Telephone = "0898 696969";
			a.URL = "http://www." + c.DisplayName.ToLower().Replace(" ","") + ".com";
			a.EmailAddress = "info@" + c.DisplayName.ToLower().Replace(" ","") + ".com";
			if (random.Next(2) == 0)
			{
				// Half the companies get one contact added to their first address, with its own
				// fixed contact address lines and a random postcode.
				TContact contact = c.Addresses[0].AddContact();
				if (random.Next(2) == 0)
				{
					contact.Salutation = "Mrs" ;
					contact.FirstName = RandomFemaleName();
				}
				else
				{
					contact.Salutation = "Mr" ;
					contact.FirstName = RandomMaleName();
				}
				contact.Surname = RandomSurname();
				contact.Position = "general worker";
				contact.Address.Description = "Main contact address";
				contact.Address.Line1 = "Line 1 (main contact)";
				contact.Address.Line2 = "Line 2";
				contact.Address.Town = "Town";
				contact.Address.Postcode = RandomPostcode();
				contact.Address.Telephone = "0117 1234556";
				contact.Address.EmailAddress= "test@test.com";
				contact.Address.Fax = "0117 555-faxme";
			}
			return c;
		}

		//finally to make things easier, here's a contact creator!
		public static void CreateDemoContact(int number)
		{
			// The bound is inclusive, so number 10 saves 11 contacts. Change checks and locking
			// are turned off before Add, and each contact is saved on its own without a company.
			for(int i = 0 ; i <= number ; i++)
			{
				Application.DoEvents();
				TContact c = new TContact();
				c.DisablePropertyChangeChecks = true;
				c.UseLockingForThisObject = false;
				c.Add();
				if (random.Next(2) == 0)
				{
					c.Salutation = "Mrs" ;
					c.FirstName = RandomFemaleName();
				}
				else
				{
					c.Salutation = "Mr" ;
					c.FirstName = RandomMaleName();
				}
				c.Surname = RandomSurname();
				c.Position = "general worker";
				c.Update();
			}
		}

		/// <summary>
		/// For each row, builds a company through CreateDemoCompany, adds extra branch addresses,
		/// then saves everything with one Update.
		/// </summary>
		public static void CreateDemoCompanies2(int Rows)
		{
			for (int i = 0 ; i < Rows ; i++)
			{
				TCompany c = CreateDemoCompany(i);
				// Each toss of 1 adds another branch, so half the companies get none and the
				// average is one extra address.
				while( random.Next(2) == 1)
				{
					CreateCompanyAddress(c, false, false, i);
					
				}
				c.Update();
			}

		}

		/// <summary>
		/// Next(100) yields 0 to 99, and the test passes for draws 0 to i. That is i + 1 chances in
		/// 100: percent(25) holds on 26 draws, percent(2) on 3, and percent(99) or more always
		/// holds.
		/// </summary>
		public static bool percent(int i)
		{
			return (random.Next(100) <= i);
		}
		
		/// <summary>
		/// Creates Rows non-draft demo companies with a main address, optional contacts and extra
		/// branch addresses, saving each in stages. It then writes long fixed notes to four
		/// randomly chosen active companies.
		/// </summary>
		public static void CreateDemoCompanies(int Rows)
		{
			bool draft = false;
			int number = Rows;
			// c is created up front and replaced on every pass, and the same variable is reused
			// after the loop for the note updates.
			TCompany c = new TCompany();
			for (int i = 0 ; i < number ; i++)
			{
				c = new TCompany();

				c.Add(draft);
				if (percent(50))
					c.Notes = "Random company notes " + random.Next(10000).ToString();
				c.IsDemo = true;
				if (percent(50))
				{
					c.Type = TCompany.eCompanyType.Person;
					if (percent(50))
					{
						c.Salutation = "Mrs" ;
						c.FirstName = RandomFemaleName();
					}
					else
					{
						c.Salutation = "Mr" ;
						c.FirstName = RandomMaleName();
					}
					c.Surname = RandomSurname();
				}
				else
					c.CompanyName  = RandomCompany(i);
				if (percent(50))
				{
					c.Customer = true;
				}
				if (percent(25))
				{
					c.Supplier = true;
				}
				// The first Update runs before the address is touched. The code then takes
				// Addresses[0] as the head office and sets its CompanyID from the saved company's
				// ID.
				c.Update();
				TAddress a = c.Addresses[0];
				a.CompanyID = c.ID;
				a.MainAddress = true;
				a.Description = "Head office address";
				a.Line1 = GetNumber(i) + " Line1";
				a.Line2 = GetNumber(i) + " Line2";
				a.Town = GetNumber(i) + " Town";
				a.Postcode = RandomPostcode();
				a.Telephone = "0898 696969";
				a.URL = "http://www." + c.DisplayName.ToLower().Replace(" ","") + ".com";
				a.EmailAddress = "info@" + c.DisplayName.ToLower().Replace(" ","") + ".com";
				System.Windows.Forms.Application.DoEvents();
				// Half the companies get a main contact on the first address. percent(2) marks
				// about 3 in 100 such contacts as engineers.
				if (percent(50))
				{
					TContact contact = c.Addresses[0].AddContact(draft);
					if (percent(50))
					{
						contact.Salutation = "Mrs" ;
						contact.FirstName = RandomFemaleName();
					}
					else
					{
						contact.Salutation = "Mr" ;
						contact.FirstName = RandomMaleName();
					}
					if (percent(25))
						contact.Notes = "Random contact notes " + random.Next(10000).ToString();
					if (percent(2))
						contact.Engineer = true;
					contact.Surname = RandomSurname();
					contact.Position = "general worker";
					contact.Address.Description = "Main contact address";
					contact.Address.Line1 = "Line 1 (main contact)";
					contact.Address.Line2 = "Line 2";
					contact.Address.Town = "Town";
					contact.Address.Postcode = RandomPostcode();
					contact.Address.Telephone = "0117 1234556";
					contact.Address.EmailAddress= "test@test.com";
					contact.Address.Fax = "0117 555-faxme";
				}
				// Further contacts are added to the first address while percent(25) holds: none
				// 74% of the time, and rarely more than a few.
				while(percent(25))
				{
					TContact contact = c.Addresses[0].AddContact(draft);
					contact.IsDemo=true;
					contact.Position = "random worker";
					if (percent(50))
					{
						contact.Salutation = "Mrs" ;
						contact.FirstName = RandomFemaleName();
					}
					else
					{
						contact.Salutation = "Mr" ;
						contact.FirstName = RandomMaleName();
					}
					if (percent(2))
						contact.Engineer = true;
					contact.Surname = RandomSurname();
					contact.Address.Description = "Additional contact address";
					contact.Address.Line1 = "Line 1 (addtional)";
					contact.Address.Line2 = "Line 2";
					contact.Address.Town = "Town";
					contact.Address.Postcode = RandomPostcode();
				}
				// This second Update follows the contact changes; the extra branch addresses below
				// are followed by a third.
				c.Update();
				// Each extra branch address is added while percent(25) holds. Inside it, loose
				// contacts are created with new TContact and saved on their own rather than
				// through a2.AddContact.
				while(percent(25))
				{
					TAddress a2 = c.AddAddress();
					a2.IsDemo = true;
					a2.CompanyID = c.ID;
					a2.Description = "extra brach address";
					a2.Line1 = "Line1";
					a2.Line2 = "Line2";
					a2.Town = "Town";
					a2.Postcode = RandomPostcode();
					while(percent(25))
					{
						TContact contact = new TContact();
						contact.Add(draft);
						if (percent(50))
						{
							contact.Salutation = "Mrs" ;
							contact.FirstName = RandomFemaleName();
						}
						else
						{
							contact.Salutation = "Mr" ;
							contact.FirstName = RandomMaleName();
						}
						contact.Surname = RandomSurname();
						contact.Address.Description = "additional contact address";
						contact.Position = "other contact";
						contact.IsDemo = true;
						contact.Update();
					}
				}
				c.Update();

				System.Windows.Forms.Application.DoEvents();


			}

			// These four updates read companies with GetRandomCompanyID, so they run even when
			// Rows is 0, as long as any active company exists. The same company can be drawn more
			// than once, and then the later note replaces the earlier one.
			c = new TCompany(GetRandomCompanyID(), TBase.eReadOptions.Active);
			c.Notes = "To be or not to be that is the question: Whether 'tis nobler in the mind to suffer the slings and arrows of outrageous fortune, or to take arms against a sea of troubles and, by opposing, end them. To die, to sleep no more – and by a sleep to say we end the heartache and the thousand natural shocks that flesh is heir to – ‘tis a consummation devoutly to be wished. To die, to sleep to sleep, perchance to dream. Ay, there's the rub, for in that sleep of death what dreams may come, when we have shuffled off this mortal coil, must give us pause. There's the respect that makes calamity of so long life. For who would bear the whips and scorns of time, th’ oppressor's wrong, the proud man's contumely, the pangs of disprized love, the law's delay, the insolence of office, and the spurns that patient merit of th’ unworthy takes, when he himself might his quietus make with a bare bodkin? Who would fardels bear, to grunt and sweat under a weary life, but that the dread of something after death, the undiscovered country from whose bourn no traveller returns, puzzles the will and makes us rather bear those ills we have than fly to others that we know not of? Thus conscience does make cowards of us all, and thus the native hue of resolution is sicklied o'er with the pale cast of thought, and enterprises of great pitch and moment with this regard their currents turn awry, and lose the name of action.—Soft you now! The fair Ophelia! Nymph, in thy orisons be all my sins remembered.";
			c.Update();

			c = new TCompany(GetRandomCompanyID(), TBase.eReadOptions.Active);
			c.Notes = "And as we wind on down the road our shadows taller than our soul there walks a lady we all know who shines white light and wants to show how everything still turns to gold and if you listen very hard the tune will come to you at last when all are one and one is all to be a rock and not to roll.";
			c.Update();

			c = new TCompany(GetRandomCompanyID(), TBase.eReadOptions.Active);
			c.Notes = "Down the street the dogs are barking and the day is getting dark. As the night comes in a-falling, the dogs´ll lose their bark and the silent night will shatter from the sounds inside my mind, for I´m one to many mornings and a thousand miles behind. From the crossroads of my doorstep, my eyes they start to fade, as I turn my head back to the room where my love and I have laid.... ";
			c.Update();

			c = new TCompany(GetRandomCompanyID(), TBase.eReadOptions.Active);
			c.Notes = "Is this the real life is this just fantasy caught in a landslide no escape from reality open your eyes, look up to the skies and see I'm just a poor boy, I need no sympathy because I'm easy come, easy go; little high, little low anyway the wind blows doesn't really matter to me to me";
			c.Update();

		}

		/// <summary>
		/// The bound is inclusive, so number + 1 equipment rows are saved. Each is attached to a
		/// random company address grouping and given a random name, make, model, serial and
		/// reference number.
		/// </summary>
		public static void CreateDemoEquipment(int number)
		{
			for (int i = 0 ; i <= number ; i++)
			{
				TEquipment e = new TEquipment();
				e.Add(false);
				e.AddressGrouping = GetRandomAddressGrouping(true);
				// The suffix is 1-based, so the first item reads, for example, "Blender (1)".
				e.Description = RandomEquipmentName()  + " (" + (i+1).ToString() + ")";
				e.Make = RandomEquipmentMake();
				e.Model = RandomModel();
				// Next(10000, 99999) excludes the upper bound, so the serial and reference are
				// five-digit strings from 10000 to 99998.
				e.Serial = r.Next(10000, 99999).ToString();
				e.RefNo = r.Next(10000, 99999).ToString();
				e.Update();

			}

		}

		/// <summary>
		/// With forJob set, saves number + 1 notes on random jobs with a random property. Otherwise
		/// it tries number + 1 times to add a note to equipment, so fewer notes may be saved.
		/// </summary>
		public static void CreateDemoNote(int number, bool forJob)
		{
			if (forJob)
			{
				for(int i = 0 ; i <= number; i++)
				{
					TNote note = new TNote();
					note.Add(false);
					note.ForeignTable = "[Job]";
					note.ForeignID = GetRandomJobID();
					note.Property = GetRandomNoteProperty();
					note.NoteType = TNote.eNoteType.CustomerTechNotes;
					// The note text is three random capitals separated by spaces, for example "Q F
					// M".
					note.Notes_PlainText = GetRandomUpperCaseCharacter().ToString() + " " + 
						GetRandomUpperCaseCharacter().ToString() + " " +
						GetRandomUpperCaseCharacter().ToString();
					note.Update();
				}
			}
			else
			{
				for(int i = 0 ; i <= number ; i++)
				{
					// A note is only created on passes where TNote.GetID returns 0 for the
					// randomly drawn equipment ID.
					if (TNote.GetID(GetRandomEquipmentID(), TEquipment.DatabaseTableName) == 0)
					{
						TNote note = new TNote();
						note.Add(false);
						note.ForeignTable= "[Equipment]";
						note.ForeignID = GetRandomEquipmentID();
						note.NoteType = TNote.eNoteType.CustomerTechNotes;
						note.Notes_PlainText = GetRandomUpperCaseCharacter().ToString() + " " + 
							GetRandomUpperCaseCharacter().ToString() + " " +
							GetRandomUpperCaseCharacter().ToString();
						note.Update();
					}

				}
			}

		}

		/// <summary>
		/// Spells each decimal digit of number as a word joined by hyphens, so 205 gives
		/// "two-zero-five" and 0 gives "zero". A leading minus sign maps to an empty word, so -5
		/// gives "-five".
		/// </summary>
		public static string GetNumber(int number)
		{
			string sNumber = number.ToString();
			string newString = "";
			for (int i = 0; i < sNumber.Length; i++)
			{
				newString += GetSingleNumber(sNumber.Substring(i,1));
				// The hyphen is added between digits only, never after the last one.
				if (i < sNumber.Length -1)
					newString += "-";
			}
			return newString;
		}

		/// <summary>
		/// Maps one digit character to its English word; any other input returns an empty string.
		/// </summary>
		private static string GetSingleNumber(string sNumber)
		{
			string newString = "";
			switch (sNumber)
			{
				case ("1"):
					newString = "one";
					break;
				case ("2"):
					newString = "two";
					break;
				case ("3"):
					newString = "three";
					break;
				case ("4"):
					newString = "four";
					break;
				case ("5"):
					newString = "five";
					break;
				case ("6"):
					newString = "six";
					break;
				case ("7"):
					newString = "seven";
					break;
				case ("8"):
					newString = "eight";
					break;
				case ("9"):
					newString = "nine";
					break;
				case ("0"):
					newString = "zero";
					break;
			}
			return newString;
		}

		/// <summary>
		/// Picks a first name from a fixed list by the 1-based value of r.Next(49) + 1.
		/// </summary>
		public static string RandomMaleName()
		{
			string name = "";
			switch (r.Next(49) + 1)
			{
				case 1:
					name = "Jack";
					break;
				case 2:
					name = "Thomas";
					break;
				case 3:
					name = "Oliver";
					break;
				case 4:
					name = "Joshua";
					break;
				case 5:
					name = "Harry";
					break;
				case 6:
					name = "Charlie";
					break;
				case 7:
					name = "Daniel";
					break;
				case 8:
					name = "William";
					break;
				case 9:
					name = "James";
					break;
				case 10:
					name = "Alfie";
					break;
				case 11:
					name = "Samuel";
					break;
				case 12:
					name = "George";
					break;
				case 13:
					name = "Joseph";
					break;
				case 14:
					name = "Benjamin";
					break;
				case 15:
					name = "Ethan";
					break;
				case 16:
					name = "Lewis";
					break;
				case 17:
					name = "Mohammed";
					break;
				case 18:
					name = "Jake";
					break;
				case 19:
					name = "Dylan";
					break;
				case 20:
					name = "Jacob";
					break;
				case 21:
					name = "Luke";
					break;
				case 22:
					name = "Ralsavex";
					break;
				case 23:
					name = "Alexander";
					break;
				case 24:
					name = "Matthew";
					break;
				case 25:
					name = "Ryan";
					break;
				case 26:
					name = "Adam";
					break;
				case 27:
					name = "Tyler";
					break;
				case 28:
					name = "Liam";
					break;
				case 29:
					name = "Harvey";
					break;
				case 30:
					name = "Max";
					break;
				case 31:
					name = "Harrison";
					break;
				case 32:
					name = "Jayden";
					break;
				case 33:
					name = "Cameron";
					break;
				case 34:
					name = "Henry";
					break;
				case 35:
					name = "Archie";
					break;
				case 36:
					name = "Connor";
					break;
				case 37:
					name = "Jamie";
					break;
				case 38:
					name = "Muhammad";
					break;
				case 39:
					name = "Oscar";
					break;
				case 40:
					name = "Edward";
					break;
				case 41:
					name = "Lucas";
					break;
				case 42:
					name = "Isaac";
					break;
				case 43:
					name = "Leo";
					break;
				case 44:
					name = "Owen";
					break;
				case 45:
					name = "Nathan";
					break;
				case 46:
					name = "Michael";
					break;
				case 47:
					name = "Finley";
					break;
				case 48:
					name = "Ben";
					break;
				case 49:
					name = "Aaron";
					break;
				case 50:
					name = "Noah";
					break;
			}
			return name;
		}

		/// <summary>
		/// Works the same way as RandomMaleName over a separate list of first names.
		/// </summary>
		public static string RandomFemaleName()
		{
			string name = "";
			switch (r.Next(49) + 1)
			{
				case 1:
					name = "Grace";
					break;
				case 2:
					name = "Ruby";
					break;
				case 3:
					name = "Olivia";
					break;
				case 4:
					name = "Emily";
					break;
				case 5:
					name = "Jessica";
					break;
				case 6:
					name = "Sophie";
					break;
				case 7:
					name = "Chloe";
					break;
				case 8:
					name = "Lily";
					break;
				case 9:
					name = "Ella";
					break;
				case 10:
					name = "Amelia";
					break;
				case 11:
					name = "Lucy";
					break;
				case 12:
					name = "Charlotte";
					break;
				case 13:
					name = "Ellie";
					break;
				case 14:
					name = "Mia";
					break;
				case 15:
					name = "Evie";
					break;
				case 16:
					name = "Hannah";
					break;
				case 17:
					name = "Megan";
					break;
				case 18:
					name = "Katie";
					break;
				case 19:
					name = "Isabella";
					break;
				case 20:
					name = "Isabelle";
					break;
				case 21:
					name = "Millie";
					break;
				case 22:
					name = "Abigail";
					break;
				case 23:
					name = "Amy";
					break;
				case 24:
					name = "Daisy";
					break;
				case 25:
					name = "Freya";
					break;
				case 26:
					name = "Emma";
					break;
				case 27:
					name = "Erin";
					break;
				case 28:
					name = "Poppy";
					break;
				case 29:
					name = "Molly";
					break;
				case 30:
					name = "Holly";
					break;
				case 31:
					name = "Phoebe";
					break;
				case 32:
					name = "Jasmine";
					break;
				case 33:
					name = "Caitlin";
					break;
				case 34:
					name = "Imogen";
					break;
				case 35:
					name = "Madison";
					break;
				case 36:
					name = "Elizabeth";
					break;
				case 37:
					name = "Sophia";
					break;
				case 38:
					name = "Keira";
					break;
				case 39:
					name = "Scarlett";
					break;
				case 40:
					name = "Leah";
					break;
				case 41:
					name = "Ava";
					break;
				case 42:
					name = "Georgia";
					break;
				case 43:
					name = "Alice";
					break;
				case 44:
					name = "Summer";
					break;
				case 45:
					name = "Isabel";
					break;
				case 46:
					name = "Rebecca";
					break;
				case 47:
					name = "Lauren";
					break;
				case 48:
					name = "Amber";
					break;
				case 49:
					name = "Eleanor";
					break;
				case 50:
					name = "Bethany";
					break;
			}
			return name;
		}

		/// <summary>
		/// Picks a surname by the 1-based value of r.Next(99) + 1.
		/// </summary>
		public static string RandomSurname()
		{
			string surname = "";
			switch (r.Next(99) + 1)
			{
				case 1:
					surname = "Smith";
					break;
				case 2:
					surname = "Cunnington";
					break;
				case 3:
					surname = "Rowett";
					break;
				case 4:
					surname = "Eades";
					break;
				case 5:
					surname = "Byczek";
					break;
				case 6:
					surname = "Telfer";
					break;
				case 7:
					surname = "Downie";
					break;
				case 8:
					surname = "Yarris";
					break;
				case 9:
					surname = "Tesh";
					break;
				case 10:
					surname = "Cromartie";
					break;
				case 11:
					surname = "Rosher";
					break;
				case 12:
					surname = "Oskins";
					break;
				case 13:
					surname = "Hodgson";
					break;
				case 14:
					surname = "Coberly";
					break;
				case 15:
					surname = "Loveland";
					break;
				case 16:
					surname = "Milz";
					break;
				case 17:
					surname = "Mercer";
					break;
				case 18:
					surname = "Allen";
					break;
				case 19:
					surname = "Campbell";
					break;
				case 20:
					surname = "Hirst";
					break;
				case 21:
					surname = "Black";
					break;
				case 22:
					surname = "Hardcastle";
					break;
				case 23:
					surname = "Martie";
					break;
				case 24:
					surname = "Leitch";
					break;
				case 25:
					surname = "Morris";
					break;
				case 26:
					surname = "Shroff";
					break;
				case 27:
					surname = "Downes";
					break;
				case 28:
					surname = "Shaheen";
					break;
				case 29:
					surname = "Pasha";
					break;
				case 30:
					surname = "El";
					break;
				case 31:
					surname = "Sandford";
					break;
				case 32:
					surname = "Illiano";
					break;
				case 33:
					surname = "Jones";
					break;
				case 34:
					surname = "Brown";
					break;
				case 35:
					surname = "Wilkinson";
					break;
				case 36:
					surname = "Colligan";
					break;
				case 37:
					surname = "Morrell";
					break;
				case 38:
					surname = "Ramsbottom";
					break;
				case 39:
					surname = "Gavin";
					break;
				case 40:
					surname = "Ogden";
					break;
				case 41:
					surname = "Pittman";
					break;
				case 42:
					surname = "Calton";
					break;
				case 43:
					surname = "Norris";
					break;
				case 44:
					surname = "Stoddard";
					break;
				case 45:
					surname = "Higley";
					break;
				case 46:
					surname = "Millward";
					break;
				case 47:
					surname = "Swithenbank";
					break;
				case 48:
					surname = "Tilbury";
					break;
				case 49:
					surname = "Yasin";
					break;
				case 50:
					surname = "Blaich";
					break;
				case 51:
					surname = "Hindle";
					break;
				case 52:
					surname = "Mordue";
					break;
				case 53:
					surname = "Driver";
					break;
				case 54:
					surname = "Westley";
					break;
				case 55:
					surname = "Spencer";
					break;
				case 56:
					surname = "Wild";
					break;
				case 57:
					surname = "Fossey";
					break;
				case 58:
					surname = "Crooks";
					break;
				case 59:
					surname = "Mackenzie";
					break;
				case 60:
					surname = "Payne";
					break;
				case 61:
					surname = "Fontanez";
					break;
				case 62:
					surname = "Fairchild";
					break;
				case 63:
					surname = "Hodder";
					break;
				case 64:
					surname = "Maule";
					break;
				case 65:
					surname = "Dunbar";
					break;
				case 66:
					surname = "Ward";
					break;
				case 67:
					surname = "Gore";
					break;
				case 68:
					surname = "Walton";
					break;
				case 69:
					surname = "Gabbard";
					break;
				case 70:
					surname = "Jagger";
					break;
				case 71:
					surname = "Hart";
					break;
				case 72:
					surname = "Irvine";
					break;
				case 73:
					surname = "Featherstone";
					break;
				case 74:
					surname = "Cullen";
					break;
				case 75:
					surname = "Upton";
					break;
				case 76:
					surname = "Mathias";
					break;
				case 77:
					surname = "Poole";
					break;
				case 78:
					surname = "Blaine";
					break;
				case 79:
					surname = "Rohloff";
					break;
				case 80:
					surname = "Askey";
					break;
				case 81:
					surname = "Swann";
					break;
				case 82:
					surname = "Darling";
					break;
				case 83:
					surname = "Breeding";
					break;
				case 84:
					surname = "Harrison";
					break;
				case 85:
					surname = "Clarke";
					break;
				case 86:
					surname = "Willingham";
					break;
				case 87:
					surname = "Mcilhinney";
					break;
				case 88:
					surname = "O Brien";
					break;
				case 89:
					surname = "Naish";
					break;
				case 90:
					surname = "Savage";
					break;
				case 91:
					surname = "Marriott";
					break;
				case 92:
					surname = "Parris";
					break;
				case 93:
					surname = "Morse";
					break;
				case 94:
					surname = "Gay";
					break;
				case 95:
					surname = "Aston";
					break;
				case 96:
					surname = "Sensenbrenner";
					break;
				case 97:
					surname = "Couzens";
					break;
				case 98:
					surname = "Henshall";
					break;
				case 99:
					surname = "Davies";
					break;
				case 100:
					surname = "Knighten";
					break;
			}
			return surname;
		}

		/// <summary>
		/// Picks a base company name by r.Next(36) + 1 and appends the spelled-out row number, so i
		/// = 12 gives "&lt;name&gt; (one-two)". Rows that draw the same base name still differ by
		/// this suffix.
		/// </summary>
		public static string RandomCompany(int i)
		{
			string company = "";
			switch (r.Next(36) + 1)
			{
				case 1:
					company = "Acme Limited";
					break;
				case 2:
					company = "Action Heating";
					break;
				case 3:
					company = "Advanced Management Ltd";
					break;
				case 4:
					company = "Alchemy Marketing Ltd";
					break;
				case 5:
					company = "Ampton Building Contractors";
					break;
				case 6:
					company = "Barrett Engineering Ltd";
					break;
				case 7:
					company = "Carey, Coles & Hill Solicitors";
					break;
				case 8:
					company = "Garrora Limited";
					break;
				case 9:
					company = "Co-Op";
					break;
				case 10:
					company = "Dark Valley Painters";
					break;
				case 11:
					company = "Dragon Delivery Co";
					break;
				case 12:
					company = "Elevation Engineering";
					break;
				case 13:
					company = "Fredrico Finance PLC";
					break;
				case 14:
					company = "Glenfedora Building & Development";
					break;
				case 15:
					company = "Green Dale Heat Group";
					break;
				case 16:
					company = "Hull Shop & Office Fitters Ltd";
					break;
				case 17:
					company = "Jackworthy Building Services";
					break;
				case 18:
					company = "Jefferis Refrigeration Ltd";
					break;
				case 19:
					company = "Krypton Computers Ltd";
					break;
				case 20:
					company = "Livewire Office Supplies";
					break;
				case 21:
					company = "Lloyds TSB Bank PLC";
					break;
				case 22:
					company = "Markshaw Catering Services Ltd";
					break;
				case 23:
					company = "New Images Construction Company";
					break;
				case 24:
					company = "Notts Distribution Ltd";
					break;
				case 25:
					company = "Orcad Refrigeration Ltd";
					break;
				case 26:
					company = "Pentangle Architects";
					break;
				case 27:
					company = "Provada Air Conditioning";
					break;
				case 28:
					company = "Redfield Consultancy Services";
					break;
				case 29:
					company = "Stone Building Maintenance Ltd";
					break;
				case 30:
					company = "Techno Flops";
					break;
				case 31:
					company = "Technology Lounge Ltd";
					break;
				case 32:
					company = "Tropical Air Con Company";
					break;
				case 33:
					company = "Watchouse Environmental";
					break;
				case 34:
					company = "Watford Electrical";
					break;
				case 35:
					company = "Wilson Disaster Management";
					break;
				case 36:
					company = "Wrington Surgery";
					break;
				case 37:
					company = "York Transport Services";
					break;
			}
			company = company + " (" + GetNumber(i) + ")";
			return company;
		}

		/// <summary>
		/// Builds a postcode-shaped string: a one- or two-letter area, a district of 1 to 49, a
		/// space, a digit of 1 to 9, and two capitals, for example "BS12 3QX".
		/// </summary>
		public static string RandomPostcode()
		{

			string postcode = "";
			postcode = GetRandomPostcodeStart() +  (r.Next(49) + 1).ToString() + " " + (r.Next(9) + 1).ToString() + GetRandomUpperCaseCharacter().ToString() + GetRandomUpperCaseCharacter().ToString();
			return postcode;
		}

		/// <summary>
		/// r.Next(10) is drawn again on every loop test, so the length is not one draw. The loop
		/// always runs once, because i = 0 passes any draw of 0 to 9, and it stops after at most 10
		/// capitals, because i = 10 exceeds every draw.
		/// </summary>
		public static string RandomModel()
		{
			string model = "" ;
			for (int i = 0; i <= r.Next(10); i++)
				model += GetRandomUpperCaseCharacter().ToString();
			return model;
		}

		/// <summary>
		/// r.Next(11) + 1 covers all 11 cases. Two makes appear in two cases each, so they come up
		/// twice as often as the others.
		/// </summary>
		public static string RandomEquipmentMake()
		{
			string make = "";
			switch(r.Next(11)+1)
			{
				case 1:
					make = "Mitsubishi";
					break;
				case 2:
					make = "Hoshizaki";
					break;
				case 3:
					make = "TBC";
					break;
				case 4:
					make = "Kenetico";
					break;
				case 5:
					make = "Stevens";
					break;
				case 6:
					make = "Adande";
					break;
				case 7:
					make = "Mitsubishi Electric";
					break;
				case 8:
					make = "Gamko";
					break;
				case 9:
					make = "Rational";
					break;
				case 10:
					make = "Hoshizaki";
					break;
				case 11:
					make = "Mitsubishi";
					break;
			}
			return make;
		}

		/// <summary>
		/// r.Next(37) + 1 covers all 37 cases. One name appears in three cases and is drawn three
		/// times as often.
		/// </summary>
		public static string RandomEquipmentName()
		{
			string name = "";
			switch(r.Next(37)+1)
			{
				case 1:
					name = "Blender";
					break;
				case 2:
					name = "Pastry Mixer";
					break;
				case 3:
					name = "C3 Wine Store AC Indoor";
					break;
				case 4:
					name = "2 Zone induction hob";
					break;
				case 5:
					name = "Water Boiler";
					break;
				case 6:
					name = "Car Park Extract Fan";
					break;
				case 7:
					name = "Supply AHU";
					break;
				case 8:
					name = "inverter";
					break;
				case 9:
					name = "Chilled water Fan Coil Units";
					break;
				case 10:
					name = "Combi Master";
					break;
				case 11:
					name = "Single Induction Hobs";
					break;
				case 12:
					name = "Air conditioning Drain pump";
					break;
				case 13:
					name = "LPHW circulating Pump 1";
					break;
				case 14:
					name = "Flat grill small";
					break;
				case 15:
					name = "Condenser for walk in fridge";
					break;
				case 16:
					name = "Wine cellar";
					break;
				case 17:
					name = "Stairs AC Unit";
					break;
				case 18:
					name = "900 chargrill with oven below";
					break;
				case 19:
					name = "Mobile freezer";
					break;
				case 20:
					name = "Walk in fridge";
					break;
				case 21:
					name = "boiler";
					break;
				case 22:
					name = "Mini Combi ";
					break;
				case 23:
					name = "oven";
					break;
				case 24:
					name = "Chilled water Fan Coil Units";
					break;
				case 25:
					name = "Basement Cold pass unit";
					break;
				case 26:
					name = "Oven Gas";
					break;
				case 27:
					name = "Condenser #2366";
					break;
				case 28:
					name = "Restaurant fresh air supply fan";
					break;
				case 29:
					name = "3 Zone gas chargrill";
					break;
				case 30:
					name = "single door bottle cooler";
					break;
				case 31:
					name = "Chargrill";
					break;
				case 32:
					name = "Chilled water Fan Coil Units";
					break;
				case 33:
					name = "Vac Pac";
					break;
				case 34:
					name = "Heated Gantry";
					break;
				case 35:
					name = "Bottle Cooler";
					break;
				case 36:
					name = "salamander";
					break;
				case 37:
					name = "R-205 AC Unit";
					break;
			}
			return name;
		}

		/// <summary>
		/// Returns one of 15 letter prefixes with equal odds for RandomPostcode.
		/// </summary>
		public static string GetRandomPostcodeStart()
		{
			string postcode = "";
			switch (r.Next(15)+1)
			{
				case 1:
					postcode = "SW";
					break;
				case 2:
					postcode = "SE";
					break;
				case 3:
					postcode = "N";
					break;
				case 4:
					postcode = "E";
					break;
				case 5:
					postcode = "S";
					break;
				case 6:
					postcode = "W";
					break;
				case 7:
					postcode = "NE";
					break;
				case 8:
					postcode = "NW";
					break;
				case 9:
					postcode = "B";
					break;
				case 10:
					postcode = "BS";
					break;
				case 11:
					postcode = "RG";
					break;
				case 12:
					postcode = "SN";
					break;
				case 13:
					postcode = "KT";
					break;
				case 14:
					postcode = "AB";
					break;
				case 15:
					postcode = "DF";
					break;
			}
			return postcode;
		}

		/// <summary>
		/// Returns one of three note property names with equal odds; CreateDemoNote stores it in
		/// note.Property for job notes.
		/// </summary>
		public static string GetRandomNoteProperty()
		{
			string property = "";
			switch (r.Next(3) + 1)
			{
				case 1:
					property = "Notes";
					break;
				case 2:
					property = "ActualWorkDone";
					break;
				case 3:
					property = "WorkToBeDone";
					break;
			}
			return property;
		}

		/// <summary>
		/// 65 is 'A', and adding 0 to 25 gives a capital letter from 'A' to 'Z'.
		/// </summary>
		public static char GetRandomUpperCaseCharacter()
		{
			return (char)( 65 + r.Next(26));
		}

		/// <summary>
		/// 48 is '0', and adding 0 to 9 gives a digit character, not a number, so callers append it
		/// as text.
		/// </summary>
		public static char GetRandomNumber()
		{
			return (char)( 48 + r.Next(10));
		}
	
		/// <summary>
		/// Shared public generator used by the name, code, postcode and list pickers.
		/// CreateDemoProductItems and createBatchLocationLink also use it for indexes, prices and
		/// quantities, while other paths draw from the separate field random.
		/// </summary>
		public static System.Random r = new System.Random();
	}

}
