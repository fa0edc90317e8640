/*
 * Loads summary report rows on a BackgroundWorker and hands them to a callback. DoStuff packs the
 * inputs into an info object, shows the worker to StartCallBack before it starts, and then runs
 * it. The DoWork handler fetches the objects, groups them with XGenericSummaryReport<T>.GetList,
 * and stores the results and groups on that same info object. The completed handler records the
 * outcome and calls Callback. The XA wrapper fetches its objects through a search engine built
 * from the report descriptor, while the X wrapper uses T's own GetList or a caller-supplied list
 * builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Garrora.Data.X;
using Newtonsoft.Json;
using Core;
using Core.Exceptions;
using Garrora.Search;
using Garrora.Data.X.Amalgamation;
using System.Runtime.CompilerServices;
using Garrora.Data.X.Amalgamation.Search;

namespace Garrora.ReportClasses
{
	public class XAGenericReport_ASyncWrapper<T> where T : XABase, new()
	{
		/// <summary>
		/// Called once the run ends, with the filled info object.
		/// </summary>
		public Func<LoadData_XAGenericSUMMARY_ASync_Info<T>, int> Callback { get; set; }

		/// <summary>
		/// Called with this wrapper and the worker before the run starts, so the caller can keep
		/// the worker, e.g. to cancel it.
		/// </summary>
		public Func<object, BackgroundWorker, int> StartCallBack { get; set; }

		public BackgroundWorker DoStuff(
			List<string> selectedProperties,
			bool setupColumns,
			bool useSavedColumnOrder,
			TSearchCriteriaGroup searchCriteria,
			List<PropertyContainer> selectedColumns,
			List<PropertyContainer> subObjectSelectedColumns,
			XReportSuperObject.eMultipleClassificationGroupingMode xSummaryClassificationGroupingMode,
			ReportDescriptor reportDescriptor)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(LoadData_XAGenericSUMMARY_DoWork);
			worker.WorkerSupportsCancellation = true;

			LoadData_XAGenericSUMMARY_ASync_Info<T> workerInfo = new LoadData_XAGenericSUMMARY_ASync_Info<T>(
				selectedProperties,
				setupColumns,
				useSavedColumnOrder,
				searchCriteria,
				selectedColumns,
				subObjectSelectedColumns,
				xSummaryClassificationGroupingMode,
				reportDescriptor
				);
			// The completed handler is given this info, as a failed or cancelled run has no Result.
			worker.RunWorkerCompleted += (s, e) => LoadData_XGenericSUMMARY_WorkCompleted(workerInfo, e);

			if (this.StartCallBack != null)
			{
				StartCallBack(this, worker);
			}


			// RunWorkerCompleted is raised on the synchronization context current at this call,
			// which is the UI thread when DoStuff is called from a WinForms thread.
			worker.RunWorkerAsync(workerInfo);
			return worker;


		}

		/// <summary>
		/// Runs on a thread-pool thread, and an exception thrown here reaches the completed handler
		/// as e.Error.
		/// </summary>
		void LoadData_XAGenericSUMMARY_DoWork(object sender, DoWorkEventArgs e)
		{
			LoadData_XAGenericSUMMARY_ASync_Info<T> workerInfo = e.Argument as LoadData_XAGenericSUMMARY_ASync_Info<T>;

			if (workerInfo != null)
			{
				// The search class is created by reflection with XA_ObjectTypes as its only
				// constructor argument. If the result is not an XASearchEngineBase, the run ends
				// without a Result.
				XASearchEngineBase se = Activator.CreateInstance(workerInfo.ReportDescriptor.SearchClass, new object[] { workerInfo.ReportDescriptor.XA_ObjectTypes }) as XASearchEngineBase;

				if (se != null)
				{
					// Init is given the selected properties and criteria before GetList is asked
					// for the objects.
					se.Init(workerInfo.SelectedProperties, workerInfo.SearchCriteria);

					List<T> l = se.GetList<T>();

					List<XReportGroupingSpecBase> outGroups;
					List<XGenericSummaryReport<T>> results =
						XGenericSummaryReport<T>.GetList(workerInfo.SelectedProperties, workerInfo.SelectedColumns, workerInfo.SubObjectSelectedColumns, out outGroups, null, workerInfo.XSummaryClassificationGroupingMode, l);

					workerInfo.Results = results;
					workerInfo.Groups = outGroups;

					// Only a run that reaches this point sets Result, and the completed handler
					// needs it to call back on success.
					e.Result = workerInfo;
				}
			}
		}


		void LoadData_XGenericSUMMARY_WorkCompleted(LoadData_XAGenericSUMMARY_ASync_Info<T> workerInfo, RunWorkerCompletedEventArgs e)
		{
			// Cancelled and failed runs reach the callback too, with their outcome in Result.
			if (this.Callback != null && (e.Cancelled || e.Error != null || e.Result is LoadData_XAGenericSUMMARY_ASync_Info<T>))
			{
				// The condition tests Cancelled and Error before Result, because reading Result of
				// a cancelled or failed run throws. Success is the default, and Cancelled is
				// checked before Error.
				workerInfo.Result = LoadData_XAGenericSUMMARY_ASync_Info<T>.eResult.Success;
				if (e.Cancelled)
				{
					workerInfo.Result = LoadData_XAGenericSUMMARY_ASync_Info<T>.eResult.Cancelled;
				}
				else if (e.Error != null)
				{
					workerInfo.Result = LoadData_XAGenericSUMMARY_ASync_Info<T>.eResult.Error;
					workerInfo.ErrorText = e.Error.Message;
				}

				this.Callback(workerInfo);
			}
		}
	}

	/// <summary>
	/// Carries one run's inputs, fixed at construction, and its outputs. Results and Groups are set
	/// by the worker, and Result and ErrorText are set on completion.
	/// </summary>
	public class LoadData_XGenericSUMMARY_ASync_Info<T> where T : XBase, new()
	{
		public enum eResult
		{
			Success = 0,
			Cancelled = 1,
			Error = 2
		}

		public eResult Result { get; set; }
		public string ErrorText { get; set; }

		public List<string> SelectedProperties { get; private set; }
		public bool SetupColumns { get; private set; }
		public bool UseSavedColumnOrder { get; private set; }
		public List<XGenericSummaryReport<T>> Results { get; set; }
		public List<XReportGroupingSpecBase> Groups { get; set; }
		public TSearchCriteriaGroup SearchCriteria { get; private set; }
		public List<PropertyContainer> SelectedColumns { get; private set; }
		public List<PropertyContainer> SubObjectSelectedColumns { get; private set; }

		public XReportSuperObject.eMultipleClassificationGroupingMode XSummaryClassificationGroupingMode { get; private set; }

		/// <summary>
		/// When set, this replaces T's own GetList as the source of objects and is called with the
		/// criteria and selected properties.
		/// </summary>
		public Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> CustomListBuilderAction { get; private set; }

		public LoadData_XGenericSUMMARY_ASync_Info(List<string> selectedProperties,
			bool setupColumns,
			bool useSavedColumnOrder,
			TSearchCriteriaGroup searchCriteria,
			List<PropertyContainer> selectedColumns,
			List<PropertyContainer> subObjectSelectedColumns,
			XReportSuperObject.eMultipleClassificationGroupingMode xSummaryClassificationGroupingMode,
			Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customListBuilderAction)
		{

			this.SelectedProperties = selectedProperties;
			this.SetupColumns = setupColumns;
			this.UseSavedColumnOrder = useSavedColumnOrder;
			this.SearchCriteria = searchCriteria;
			this.SelectedColumns = selectedColumns;
			this.SubObjectSelectedColumns = subObjectSelectedColumns;
			this.XSummaryClassificationGroupingMode = xSummaryClassificationGroupingMode;

			this.CustomListBuilderAction = customListBuilderAction;
		}

	}


	public class XGenericReport_ASyncWrapper<T> where T : XBase, new()
	{

		public Func<LoadData_XGenericSUMMARY_ASync_Info<T>, int> Callback { get; set; }

		public Func<object, BackgroundWorker, int> StartCallBack { get; set; }

		public BackgroundWorker DoStuff(
			List<string> selectedProperties,
			bool setupColumns,
			bool useSavedColumnOrder,
			TSearchCriteriaGroup searchCriteria,
			List<PropertyContainer> selectedColumns, 
			List<PropertyContainer> subObjectSelectedColumns,
			XReportSuperObject.eMultipleClassificationGroupingMode xSummaryClassificationGroupingMode, 
			Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customListBuilderAction)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(LoadData_XGenericSUMMARY_DoWork);
			worker.WorkerSupportsCancellation = true;

			LoadData_XGenericSUMMARY_ASync_Info<T> workerInfo = new LoadData_XGenericSUMMARY_ASync_Info<T>(
				selectedProperties,
				setupColumns,
				useSavedColumnOrder,
				searchCriteria,
				selectedColumns,
				subObjectSelectedColumns,
				xSummaryClassificationGroupingMode,
				customListBuilderAction
				);
			// The completed handler is given this info, as a failed or cancelled run has no Result.
			worker.RunWorkerCompleted += (s, e) => LoadData_XGenericSUMMARY_WorkCompleted(workerInfo, e);

			


			if (this.StartCallBack != null)
			{
				StartCallBack(this, worker);
			}


			worker.RunWorkerAsync(workerInfo);
			return worker;


		}

		void LoadData_XGenericSUMMARY_DoWork(object sender, DoWorkEventArgs e)
		{
			LoadData_XGenericSUMMARY_ASync_Info<T> workerInfo = e.Argument as LoadData_XGenericSUMMARY_ASync_Info<T>;

			if (workerInfo != null)
			{

				// A new T instance is used only to call GetList on the default path.
				T o = new T();
				List<T> l;
				if (workerInfo.CustomListBuilderAction == null)
				{
					l = o.GetList<T>(workerInfo.SelectedProperties, workerInfo.SearchCriteria, "", null);
				}
				else
				{
					l = new List<T>();
					// The builder's List is cast element by element to T. An element of another
					// type throws, which ends the run with e.Error.
					l.AddRange(System.Linq.Enumerable.Cast<T>(workerInfo.CustomListBuilderAction(workerInfo.SearchCriteria, workerInfo.SelectedProperties).List));
				}

				List<XReportGroupingSpecBase> outGroups;
				List<XGenericSummaryReport<T>> results =
					XGenericSummaryReport<T>.GetList(workerInfo.SelectedProperties, workerInfo.SelectedColumns, workerInfo.SubObjectSelectedColumns, out outGroups, null, workerInfo.XSummaryClassificationGroupingMode, l);

				workerInfo.Results = results;
				workerInfo.Groups = outGroups;

				// Without workerInfo no Result is set, and the completed handler then skips the
				// callback unless the run failed or was cancelled.
				e.Result = workerInfo;
			}
		}


		void LoadData_XGenericSUMMARY_WorkCompleted(LoadData_XGenericSUMMARY_ASync_Info<T> workerInfo, RunWorkerCompletedEventArgs e)
		{
			// Cancelled and failed runs reach the callback too, with their outcome in Result.
			if (this.Callback != null && (e.Cancelled || e.Error != null || e.Result is LoadData_XGenericSUMMARY_ASync_Info<T>))
			{
				// As in the XA wrapper, Result is read only after Cancelled and Error are ruled
				// out, since reading it in those cases would throw.
				workerInfo.Result = LoadData_XGenericSUMMARY_ASync_Info<T>.eResult.Success;
				if (e.Cancelled)
				{
					workerInfo.Result = LoadData_XGenericSUMMARY_ASync_Info<T>.eResult.Cancelled;
				}
				else if (e.Error != null)
				{
					workerInfo.Result = LoadData_XGenericSUMMARY_ASync_Info<T>.eResult.Error;
					workerInfo.ErrorText = e.Error.Message;
				}

				this.Callback(workerInfo);
			}
		}
	}
}
