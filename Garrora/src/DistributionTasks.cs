/*
 * Runs named background jobs, each an ordered list of subtasks, through a DistributionCenter that
 * starts paused. Before each run, _DoTask checks the pause flag, the task's RunNow schedule, its
 * startup delay and an optional named lock that keeps tasks sharing a lock name from overlapping.
 * DoTimedTasks runs each timed task once on a BackgroundWorker, and DoTask(name) runs one task on
 * the calling thread. A shared RunningTasks counter, raised before each run and lowered through
 * OnTaskComplete, lets WaitForIdle block until work drains. Idle callbacks queued during a timed
 * pass wait until that pass ends.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using static Garrora.Data.TClassification;

namespace Garrora
{
    /// <summary>
    /// Adds a schedule to the base task: EveryTime runs on every pass, and Timed runs at most once
    /// per RunEveryDuration.
    /// </summary>
    public class TimedDistributionTask : DistributionTaskBase
    {
        public DateTime? LastRun { get; set; }
        public TimeSpan RunEveryDuration { get; set; }
        public eTimedTaskPeriod TimedTaskPeriod { get; private set; }

        public enum eTimedTaskPeriod
        {
            EveryTime,
            Timed
        }

        /// <summary>
        /// Passes TimeSpan.MinValue as the duration; RunNow never reads the duration for EveryTime
        /// tasks.
        /// </summary>
        public TimedDistributionTask(string taskName, string lockName, eTimedTaskPeriod period) : this(taskName, lockName, period, TimeSpan.MinValue)
        {
            
        }

        public TimedDistributionTask(string taskName, string lockName, eTimedTaskPeriod period, TimeSpan runEveryDuration) : base(taskName, lockName)
        {
            this.TimedTaskPeriod = period;
            this.RunEveryDuration = runEveryDuration;
        }


        /// <summary>
        /// LastRun is stamped whenever this returns true, before _DoTask checks the startup delay
        /// and the lock. A run turned away by those checks still restarts the interval.
        /// </summary>
        public override bool RunNow()
        {
            if (TimedTaskPeriod == eTimedTaskPeriod.EveryTime)
            {
                return true;
            }
            else
            {
                // The first Timed check always runs and starts the clock.
                if (this.LastRun == null)
                {
                    this.LastRun = DateTime.Now;
                    return true;
                }
                else
                {
                    // Requires strictly later than LastRun plus the duration. With 5 minutes and
                    // LastRun at 10:00, a check at 10:04 returns false, and one at 10:06 returns
                    // true and moves LastRun to 10:06.
                    if(DateTime.Now > this.LastRun.Value.Add(this.RunEveryDuration))
                    {
                        this.LastRun = DateTime.Now;
                        return true;
                    }else
                    {
                        return false;
                    }
                }
            }
            
        }
    }


    /// <summary>
    /// Holds a task's ordered subtasks, its name and optional lock name, its startup delay and its
    /// completion callbacks; DoTask runs the subtasks in the order they were added.
    /// </summary>
    public abstract class DistributionTaskBase
    {
        public enum eTaskRunType
        {
            Manual,
            Auto
        }

        public List<DistributionCenterSubTask> SubTasks { get; private set; }
        public string TaskName { get; private set; }
        public string LockName { get; private set; }

        public TimeSpan DelayStartTime { get; set; }

        /// <summary>
        /// Set by DoTask when any run finishes, including one that threw; after that the startup
        /// delay is no longer checked.
        /// </summary>
        public bool HasRun { get; set; }

        /// <summary>
        /// True after the first run. Before that, it is true only once the current time is past the
        /// centre's start time plus DelayStartTime, so with a 30 second delay and a 09:00:00 start,
        /// 09:00:20 gives false.
        /// </summary>
        public bool HasDelayedStartTimeElapsed(DateTime DistroCenterStartupTime)
        {
            if (HasRun == true)
            {
                return true;
            }

            if (DateTime.Now > DistroCenterStartupTime.Add(this.DelayStartTime))
            {
                return true;
            }
            return false;

        }


        public delegate void UpdateLabelCallback(string message);
        private UpdateLabelCallback updateProgressCallback;

        public delegate void TaskCompleteCallBack();
        private TaskCompleteCallBack taskCompleteCallback;

        bool _TasksCanRun = true;

        /// <summary>
        /// The name is required because the centre keys tasks by it. A null or empty lock name
        /// means the task runs without a named lock.
        /// </summary>
        public DistributionTaskBase(String taskName, String lockName)
        {
            if(String.IsNullOrEmpty(taskName))
            {
                throw new Exception( @"Task names are not optional !");
            }
            this.TaskName = taskName;
            this.LockName = lockName;
            this.SubTasks = new List<DistributionCenterSubTask>();
        }

        /// <summary>
        /// Without a dispatcher the action runs on whichever thread runs the task, which for timed
        /// passes is the background worker.
        /// </summary>
        public void AddSubTask(String descrption, Action actionToRun, System.Windows.Threading.DispatcherObject dispatcher = null, DistributionCenterSubTask.eInvokeMode invokeMode = DistributionCenterSubTask.eInvokeMode.Invoke)
        {
            DistributionCenterSubTaskSimple simple = new DistributionCenterSubTaskSimple(dispatcher, invokeMode);
            simple.ActionToRun = actionToRun;
            simple.Description = descrption;

            this.SubTasks.Add(simple);

            
        }

        /// <summary>
        /// The three flags are captured now and passed unchanged on every run.
        /// </summary>
        public void AddParamSubTask(String descritpion, Action<bool, bool, bool> actionToRun, bool arg1, bool arg2, bool arg3, System.Windows.Threading.DispatcherObject dispatcher = null, DistributionCenterSubTask.eInvokeMode invokeMode = DistributionCenterSubTask.eInvokeMode.Invoke)
        {
            DistributionCenterSubTaskServerDesktop simple = new DistributionCenterSubTaskServerDesktop(dispatcher, invokeMode);
            simple.ParameterizedAction = actionToRun;
            simple.Description = descritpion;
            simple.Arg1 = arg1;
            simple.Arg2 = arg2;
            simple.Arg3 = arg3;
            this.SubTasks.Add(simple);
        }


        /// <summary>
        /// Only one progress callback is kept; a later call replaces the earlier one, and null
        /// turns updates off.
        /// </summary>
        public void SetProgressCallback(UpdateLabelCallback callback)
        {
            this.updateProgressCallback = callback;
        }

        public void SetCompleteCallBack(TaskCompleteCallBack callback)
        {
            this.taskCompleteCallback = callback;
        }

        protected void UpdateStatusLabel(String message)
        {
            if (updateProgressCallback != null)
            {
                updateProgressCallback(message);
            }
        }

        private void _DoSubTask(DistributionCenterSubTask subTask)
        {
            this.UpdateStatusLabel(subTask.Description);
           
            // Dispatched subtasks run RunAction on the dispatcher, so a parameterised subtask gets
            // its arguments there too.
            if (subTask.DispatcherObject == null)
            {
                subTask.RunAction();
            }
            else
            {
                switch (subTask.InvokeMode)
                {
                    case DistributionCenterSubTask.eInvokeMode.Invoke:
                        subTask.DispatcherObject.Dispatcher.Invoke(new Action(subTask.RunAction));
                        break;
                    // BeginInvoke queues the action and returns at once, so DoTask can report
                    // completion before this subtask has run; Invoke blocks until the subtask
                    // finishes.
                    case DistributionCenterSubTask.eInvokeMode.BeginInvoke:
                        subTask.DispatcherObject.Dispatcher.BeginInvoke(new Action(subTask.RunAction));
                        break;
                }
            }
        }

        /// <summary>
        /// Runs no subtask in restore mode: HasRun stays unchanged and the completion callback does
        /// not fire; only the centre is told the task is over, so its running count stays balanced.
        /// </summary>
        public void DoTask()
        {
            if(TDbConfig.RestoreMode)
            {
                if (this.OnTaskComplete != null)
                {
                    this.OnTaskComplete();
                }
                return;
            }

            try
            {
                // A subtask that throws stops the remaining ones; the finally below still runs,
                // and the exception then leaves DoTask.
                foreach (DistributionCenterSubTask subTask in this.SubTasks)
                {
                    this._DoSubTask(subTask);
                }

            }
            finally
            {
                // TIDY UP BOUYS
                this.UpdateStatusLabel("Idle..");
                // Set even when a subtask threw, so HasDelayedStartTimeElapsed stops holding this
                // task back.
                this.HasRun = true;

                if (this.taskCompleteCallback != null)
                {
                    this.taskCompleteCallback();
                }

                // Fires after the public completion callback. The centre's handler uses it to
                // lower RunningTasks, and without it WaitForIdle would keep waiting.
                if (this.OnTaskComplete != null)
                {
                    this.OnTaskComplete();
                }
            }

          
        }

        /// <summary>
        /// Called by the centre before every run; implementations may update their own state when
        /// they return true.
        /// </summary>
        public abstract bool RunNow();

        private bool CanTasksRun()
        {
            bool returnVal = true;
            if (TConst.RETRY_MESSAGE_ON_SCREEN)
            {
                returnVal = false;
            }
            if (TConst.OOPS_ERROR_ON_SCREEN)
            {
                returnVal = false;
            }
            if (returnVal == true)
            {
                returnVal = this._TasksCanRun;
            }

            return returnVal;
        }

        /// <summary>
        /// Subscribed by DistributionCenter.AddTask and raised from DoTask's finally or from its
        /// restore-mode return.
        /// </summary>
        internal event TaskCompleteCallBack OnTaskComplete;
    }
    /// <summary>
    /// One unit of work within a task. A null DispatcherObject means it runs inline; otherwise it
    /// is sent to that object's dispatcher using InvokeMode.
    /// </summary>
    public abstract class DistributionCenterSubTask
    {
        public enum eInvokeMode
        {
            Invoke,
            BeginInvoke
        }
        public DispatcherObject DispatcherObject;
        public abstract void RunAction();
        public String Description { get; set; }
        /// <summary>
        /// Only the simple subtask runs this; the three-flag subtask runs ParameterizedAction
        /// instead.
        /// </summary>
        public Action ActionToRun { get; set; }
        public eInvokeMode InvokeMode { get; set; }
    }

    public class DistributionCenterSubTaskSimple : DistributionCenterSubTask
    {
        public DistributionCenterSubTaskSimple(DispatcherObject dispatcher, eInvokeMode invokeMode)
        {
            this.InvokeMode = invokeMode;
            this.DispatcherObject = dispatcher;
        }
        public override void RunAction()
        {
            if (this.ActionToRun != null)
            {
                this.ActionToRun();
            }
        }
    }

    public class DistributionCenterSubTaskServerDesktop : DistributionCenterSubTask
    {
        public Action<bool, bool, bool> ParameterizedAction { get; set; }
        public bool Arg1 { get; set; }
        public bool Arg2 { get; set; }
        public bool Arg3 { get; set; }

        public DistributionCenterSubTaskServerDesktop(DispatcherObject dispatcher, eInvokeMode invokeMode)
        {
            this.InvokeMode = invokeMode;
            this.DispatcherObject = dispatcher;
        }
        /// <summary>
        /// Calls the stored action with the three stored flags, or does nothing if no action was
        /// set.
        /// </summary>
        public override void RunAction()
        {
            if (this.ParameterizedAction != null)
            {
                this.ParameterizedAction(Arg1, Arg2, Arg3);
            }
        }
    }

    /// <summary>
    /// Describes work to run on Dispatcher when the centre is idle. Dispatcher must be set, because
    /// RunIdleTask invokes on it without a check. PauseDistroCenter pauses the centre before the
    /// callback, and nothing here unpauses it.
    /// </summary>
    public class DistributionCenterIdleCallbackTask
    {
        public Action CallbackAction { get; set; }
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        public bool PauseDistroCenter { get; set; }
    }

    /// <summary>
    /// A callback that WaitForIdle runs once RunningTasks reaches zero.
    /// </summary>
    public abstract class DistroCallbackBase
    {
        public abstract void RunCalback();
    }

    /// <summary>
    /// Holds four handlers from construction and passes them into RunnalbeSyncAction when run; if
    /// that action is not set, running does nothing.
    /// </summary>
    public class SkynetSyncIdleCallback : DistroCallbackBase
    {
        Skynet.Sync.QuickSyncCompleteHandler CompleteHandler;
        Skynet.Sync._Feedback feddBackHandler;
        Skynet.Sync._AfterSync afterSyncHandler;
        Action<Exception> OnError;

        public Action<Skynet.Sync.QuickSyncCompleteHandler, Skynet.Sync._Feedback, Skynet.Sync._AfterSync , Action<Exception>> RunnalbeSyncAction;

        public SkynetSyncIdleCallback(Skynet.Sync.QuickSyncCompleteHandler CompleteHandler, Skynet.Sync._Feedback feddBackHandler, Skynet.Sync._AfterSync afterSyncHandler, Action<Exception> OnError)
        {
            this.CompleteHandler = CompleteHandler;
            this.afterSyncHandler = afterSyncHandler;
            this.OnError = OnError;
            this.feddBackHandler = feddBackHandler; 
        }
        public override void RunCalback()
        {
            if(this.RunnalbeSyncAction != null)
            {
                this.RunnalbeSyncAction(this.CompleteHandler, this.feddBackHandler, this.afterSyncHandler, this.OnError);
            }
        }
    }

    public class DistributionCenter
    {
        public enum eTimerThreadedOption
        {
            Default,
            ForceThreaded,
            ForceNonThreaded
        }

        /// <summary>
        /// Values are powers of two, so they can be combined as flags.
        /// </summary>
        public enum eTimerOptions
        {
            None = 0,
            Postman = 1,
            Outlook = 2,
            CalculateAllReminders = 4,
            RunNonThreadedPart = 8,
        }


        /// <summary>
        /// Count of tasks currently inside DoTask, changed only under TaskLockObject; WaitForIdle
        /// polls it.
        /// </summary>
        private int RunningTasks = 0;
        /// <summary>
        /// True from the start of a background pass until its stacked idle callbacks have run;
        /// AddIdleTask uses it to choose between running a callback now and stacking it.
        /// </summary>
        private bool TimedTasksRunning = false;
        private Dictionary<string, DistributionTaskBase> _Tasks { get; set; }

        /// <summary>
        /// Maps each lock name to whether a task holding it is running; guarded by locking the
        /// dictionary itself.
        /// </summary>
        private Dictionary<String, bool> _TaskLocks = new Dictionary<string, bool>();
        private DateTime InialisedDateTime { get; set; }

        /// <summary>
        /// A stack, so deferred idle callbacks run newest first.
        /// </summary>
        private Stack<DistributionCenterIdleCallbackTask> _IdleTasks = new Stack<DistributionCenterIdleCallbackTask>();

        /// <summary>
        /// Static, so every centre instance shares this counter lock.
        /// </summary>
        private static object TaskLockObject = new object();

        private static object LockObject = new object();

        /// <summary>
        /// Starts true, so nothing runs until Start or UnPause is called.
        /// </summary>
        bool Paused = true;

        private System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        public DistributionCenter()
        {
            this._Tasks = new Dictionary<string, DistributionTaskBase>();
            this.InialisedDateTime = DateTime.Now;
            this.worker.DoWork += Worker_DoWork;
            this.worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Pauses the centre, then polls every 10 ms until RunningTasks is zero. The centre stays
        /// paused afterwards, so the caller must call UnPause or Start to resume. Always returns
        /// true.
        /// </summary>
        public bool WaitForIdle()
        {
            // Don't run any more tasks
            this.Paused = true;

            while (RunningTasks > 0)
            {
                Thread.Sleep(10);
            }

            return true;
        }

        public void WaitForIdle(DistroCallbackBase callback)
        {
            // Don't run any more tasks
            this.Paused = true;

            while (RunningTasks > 0)
            {
                Thread.Sleep(10);
            }
            // Runs the callback on the calling thread once the centre is idle; a null callback is
            // skipped. The centre is left paused.
            if (callback != null)
            {
                callback.RunCalback();
            }
        }

        public void UnPause()
        {
            this.Paused = false;
        }

        /// <summary>
        /// Task names must be unique within the centre; a duplicate throws and the task is not
        /// added.
        /// </summary>
        public void AddTask(DistributionTaskBase task)
        {
            if (this._Tasks.ContainsKey(task.TaskName))
            {
                throw new Exception(String.Format("A task with the name '{0}' already exists in the distribution centre!", task.TaskName));
            }

            this._Tasks.Add(task.TaskName, task);
            task.OnTaskComplete += Task_OnTaskComplete;
        }

        /// <summary>
        /// Balances the increment made in _DoTask.
        /// </summary>
        private void Task_OnTaskComplete()
        {
            lock(DistributionCenter.TaskLockObject)
            {
                RunningTasks--;
            }
        }

        public void ClearTasks()
        {
            this._Tasks.Clear();
        }

        /// <summary>
        /// Checks, in order, the pause flag, the task's schedule, its startup delay and then its
        /// named lock. A failed check returns silently and the task is skipped this time.
        /// </summary>
        private void _DoTask(DistributionTaskBase task)
        {
            if (this.Paused == true)
            {
                return;
            }

            if (task.RunNow() == false)
            {
                return;
            }

            if (!task.HasDelayedStartTimeElapsed(this.InialisedDateTime))
            {
                return;
            }

            bool runTask = false;
            bool wantsLock = false;
            if (String.IsNullOrEmpty(task.LockName))
            {
                runTask = true;
            }
            else
            {
                wantsLock = true;

                // Adds an unheld entry the first time a lock name is seen.
                lock(this._TaskLocks)
                {
                    if(!this._TaskLocks.ContainsKey(task.LockName))
                    {
                        this._TaskLocks.Add(task.LockName, false);
                    }
                }

                // The test and the set happen under one lock, so only one of two tasks with the
                // same lock name can claim it; the other is skipped rather than made to wait.
                lock(this._TaskLocks)
                {
                    if(this._TaskLocks[task.LockName] == false)
                    {
                        this._TaskLocks[task.LockName] = true;
                        runTask = true;
                    }
                }
            }

            if (runTask)
            {
                try
                {
                    // Incremented before DoTask so WaitForIdle sees the task. DoTask's OnTaskComplete
                    // (from its finally, or its restore-mode return) performs the matching decrement.
                    lock(DistributionCenter.TaskLockObject)
                    {
                        RunningTasks++;
                    }
                    task.DoTask();
                }
                finally
                {
                    // Release Lock IF any..
                    if (wantsLock)
                    {
                        // Released in finally so a task that throws does not block others sharing
                        // its lock name.
                        lock (this._TaskLocks)
                        {
                            this._TaskLocks[task.LockName] = false;
                        }
                    }
                }

                
            }

            
        }

        


        /// <summary>
        /// Runs the named task synchronously on the calling thread, through the same checks as a
        /// timed pass; an unknown name throws.
        /// </summary>
        public void DoTask(String taskName)
        {
            if (this._Tasks.ContainsKey(taskName))
            {
                this._DoTask(this._Tasks[taskName]);
            }
            else
            {
                throw new Exception(String.Format("No task found with name '{0}'", taskName));
            }

        }

        /// <summary>
        /// Starts a background pass unless one is running, in which case the request is dropped
        /// rather than queued. The static lock keeps two callers from both passing the busy check.
        /// </summary>
        public void DoTimedTasks()
        {
            lock(LockObject)
            {
                if (!this.worker.IsBusy)
                {
                    this.worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Idle callbacks queued during the pass run here, most recent first because a stack is
        /// used. A subtask that threw ends the pass; its exception is then thrown on here, to the
        /// thread that started the pass, as DoTask lets it propagate.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (this._IdleTasks.Count > 0)
            {
                // The count is re-read on each loop, so a callback added while the stack drains
                // also runs here, because TimedTasksRunning is still true at that point.
                while (this._IdleTasks.Count > 0)
                {
                    DistributionCenterIdleCallbackTask idleTask = this._IdleTasks.Pop();
                    this.RunIdleTask(idleTask);
                }
            }
            this.TimedTasksRunning = false;

            if (e.Error != null)
            {
                // Rethrows with the original stack trace kept.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.Error).Throw();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the callback has finished on the dispatcher thread.
        /// </summary>
        private void RunIdleTask(DistributionCenterIdleCallbackTask task)
        {
            if (task.PauseDistroCenter == true)
            {
                this.Paused = true;
            }

            task.Dispatcher.Invoke(task.CallbackAction);  
        }
        /// <summary>
        /// Runs on the worker thread and tries only TimedDistributionTask instances; other tasks
        /// run only through DoTask(name).
        /// </summary>
        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            this.TimedTasksRunning = true;

            foreach (DistributionTaskBase task in this._Tasks.Values)
            {
                if(task is TimedDistributionTask)
                {
                    this._DoTask(task);
                }
                                
            }
        }

        public void Start()
        {
            this.Paused = false;
        }

        /// <summary>
        /// Outside a background pass the callback runs at once and blocks the caller; during a pass
        /// it is stacked for Worker_RunWorkerCompleted.
        /// </summary>
        public void AddIdleTask(DistributionCenterIdleCallbackTask idleTask)
        {
            if (this.TimedTasksRunning == false)
            {
                this.RunIdleTask(idleTask);
            }
            else
            {
                this._IdleTasks.Push(idleTask);
            }
        }

    }
}
