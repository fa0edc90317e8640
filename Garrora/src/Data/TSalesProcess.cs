/*
 * Marks action lists as sales processes: both Add overloads call the base Add and then set
 * _IsSalesProcess, and the GetList overloads hide the inherited ones and pass true as the extra
 * argument to TActionList.GetList.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Transactions;

using Core;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
	public class TSalesProcess : Garrora.Data.TActionList
	{
		public TSalesProcess() : base() { }
		public TSalesProcess(int id, TBase.eReadOptions opt) : base(id, opt) { }
		public TSalesProcess(int id, TBase.eReadOptions opt, IHasSalesProcess parent) : base(id, opt)
		{
			// A parent that is not a TBase makes this cast throw.
			base.ParentObject = (TBase)parent;
		}

		public override void Add()
		{
			base.Add();

			base._IsSalesProcess = true;
		}

		public override void Add(bool CreateDraft)
		{
			base.Add(CreateDraft);

			base._IsSalesProcess = true;
		}

		public new static List<TActionList> GetList(string foreignTable, int foreignID, TBase parentObject)
		{
			return TActionList.GetList(foreignTable, foreignID, parentObject, true);
		}

		public new static List<TActionList> GetList(bool templates)
		{
			return TActionList.GetList(templates, true);
		}

		public override bool SomethingChangedDeep
		{
			get { return base.SomethingChangedDeep; }
		}

	}
}
