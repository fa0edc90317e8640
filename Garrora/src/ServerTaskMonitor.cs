/*
 * Tracks named server tasks by start and end time for display and logging. StartTask and EndTask
 * are called in pairs with the same name, and both return at once when Settings.Postman.Monitor is
 * off. Each distinct name gets one ServerTask record in a concurrent bag, and that record is
 * reused on later starts, so it builds up a run count and a longest duration. Each StartTask and
 * EndTask that gets past the Monitor check raises TasksChanged. When EventLogging is set and the
 * debug level is at least 10, those calls are also written to the event log.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Garrora
{
    public class ServerTaskMonitor
    {
        /// <summary>
        /// Records are looked up by Name through a list snapshot; only StartTask adds to the bag,
        /// and nothing here removes from it.
        /// </summary>
        private ConcurrentBag<ServerTask> _Tasks = new ConcurrentBag<ServerTask>();
        public string LastActiveTask = "";

        public Action TasksChanged;

        public List<ServerTask> Tasks
        {
            get
            {
                // Returns a copy of the bag's contents, so callers can enumerate freely, but the
                // ServerTask objects in it are the same shared instances.
                return new List<ServerTask>(_Tasks);
            }
        }

        public bool TaskInProgress = false;
        private int _taskLevel = 0;

        public enum eTaskType
        {
            Undefinded,
            General,
            DesktopTask,
            Postman,
        }

        public Server.StatusMsgUpdates EventLogging = null;

        public void StartTask(string name, eTaskType taskType)
        {
            if (!Settings.Postman.Monitor)
            {
                return;
            }

            if ((EventLogging != null) && (TContext.Current.DbConfig.DebugLevel >= 10))
            {
                EventLogging(name, null, EventLogEntryType.Information, 10);
            }
            LastActiveTask = name;
            TaskInProgress = true;
            _taskLevel++;

            // Reuses the existing record for this name, and sets End back to null so Duration
            // reports live elapsed time while the task runs.
            ServerTask task = _Tasks.ToList().Find(o => o.Name == name);

            if (task == null)
            {
                task = new ServerTask() { Name = name };
                _Tasks.Add(task);
            }
            task.TaskType = taskType;
            task.Start = DateTime.Now;
            task.End = null;
            task.Running = true;
            // Count grows by one per start, giving the number of runs since the record was
            // created.
            task.Count++;

            TasksChanged?.Invoke();
        }

        public long EndTask(string name)
        {
            if(!Settings.Postman.Monitor)
            {
                return 0;
            }

            long elapsedMilliseconds = 0;
            LastActiveTask = name;
            TaskInProgress = false;
            _taskLevel--;
            // An unknown name leaves the result at 0 but still fires TasksChanged.
            ServerTask task = _Tasks.ToList().Find(o => o.Name == name);
            if (task != null)
            {
                task.End = DateTime.Now;
                task.Running = false;
                // End is set first so Duration is fixed; e.g. a start at 10:00:00.000 and an end
                // at 10:00:02.500 give 2.5 s, which replaces a longest duration of 1.8 s.
                if(task.LongestDuration == null || task.Duration > task.LongestDuration) { task.LongestDuration = task.Duration; }   
                elapsedMilliseconds = task.ElapsedMilliseconds;
                if((EventLogging != null) && (TContext.Current.DbConfig.DebugLevel >= 10))
                {
                    EventLogging($"EndTask: {name} {task.ElapsedMilliseconds}ms", null, EventLogEntryType.Information, 10);
                }
            }

            TasksChanged?.Invoke();

            return elapsedMilliseconds;
        }
    }

    public class ServerTask
    {
        public string Name { get; internal set; }
        public bool Running { get; internal set; }
        public string RunningText
        {
            get
            {
                if (Running)
                {
                    return "YES";
                }
                else
                {
                    return "NO";
                }
            }
        }
        public DateTime? Start { get; internal set; }
        public DateTime? End { get; internal set; }
        public int Count { get; internal set; }
        public string DurationText
        {
            get
            {
                if (Duration == null)
                {
                    return string.Empty;
                }
                return Duration.ToString();
            }
        }
        public string StartEndText
        {
            get
            {
                if (Start == null || End == null)
                {
                    return string.Empty;
                }
                return String.Format("{0} -> {1}", Start, End);
            }
        }
        public long ElapsedMilliseconds
        {
            get
            {
                if (Duration == null)
                {
                    return 0;
                }

                return (long)Duration.Value.TotalMilliseconds;
            }
        }
        public ServerTaskMonitor.eTaskType TaskType { get; internal set; }

        /// <summary>
        /// A completed run gives End minus Start, a run still going gives the time since Start, and
        /// no Start gives null, which DurationText shows as empty and ElapsedMilliseconds as 0.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if(Start != null && End != null)
                {
                    return End.Value - Start.Value;
                }
                else if(Start != null && End == null)
                {
                    return DateTime.Now - Start.Value;
                }

                return null;
            }
        }

        public TimeSpan? LongestDuration { get; internal set; } = null;

        public override string ToString()
        {
            return Name + " Running:" + RunningText + " " + DurationText + " " + StartEndText;
        }

        public string ToString(bool forHumans)
        {
            if (forHumans)
            {
                return ToString();
            }
            // Pipe-separated form, such as Sync|2500|Postman followed by the application flavour's
            // display name.
            return $"{Name}|{ElapsedMilliseconds}|{TaskType}|{TContext.Current.ApplicationFlavour.DisplayName}";
        }
    }
}
