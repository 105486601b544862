/*
 * Keeps a process-wide record of faults, with one bounded queue per FaultPart, and lets callers
 * subscribe either to one part and type or to every type of a part. The static RegisterFault logs
 * the fault at error level and then enqueues it. The queue's CollectionChanged event reaches
 * FaultQueueCollectionChanged, which looks up the two matching handler keys and invokes any
 * subscribed delegates through the application dispatcher. Handler keys are strings built once in
 * the constructor and handed back as the same objects on every lookup. EventHandlerList needs this
 * because it matches keys by reference.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using IRwin.Models;
using NLog;
using System.Windows.Controls;
using IRwin.Tools;

namespace IRwin.Model.FaultCollection
{
    public class FaultModel
    {
        protected const string ALL_TYPE = "ALL";

        public static FaultModel Instance { get; } = new FaultModel();

        /// <summary>
        /// Indexed by the FaultPart value cast to int, so part values are expected to run from 0 to
        /// count minus 1.
        /// </summary>
        public LimitedQueue<Fault>[] Faults { get; } = new LimitedQueue<Fault>[Enum.GetNames(typeof(FaultPart)).Length];

        protected EventHandlerList faultEventDelegates = new EventHandlerList();
        /// <summary>
        /// Rows are parts; columns 0 to n-1 are fault types, and the extra last column holds the
        /// part's catch-all key ending in "/ALL".
        /// </summary>
        protected object[,] faultEventHandlerKeyLexicon = new object[Enum.GetNames(typeof(FaultPart)).Length, Enum.GetNames(typeof(FaultType)).Length + 1];

        private FaultModel()
        {
            for (int i = 0; i < Faults.Length; i++)
            {
                // Each queue is created with limit 10 and named after its part.
                Faults[i] = new LimitedQueue<Fault>(10, Enum.GetName(typeof(FaultPart), i));
                for (int j = 0; j < Enum.GetNames(typeof(FaultType)).Length + 1; j++)
                {
                    if (j < Enum.GetNames(typeof(FaultType)).Length)
                    {
                        faultEventHandlerKeyLexicon[i, j] = GetFaultPartName(i) + "/" + GetFaultTypeName(j);
                    }
                    else
                    {
                        faultEventHandlerKeyLexicon[i, j] = GetFaultPartName(i) + "/" + ALL_TYPE;
                    }
                }
            }

            foreach (var item in Faults)
            {
                // Every queue feeds the same handler, which dispatches on the fault's own Part and
                // Type rather than on the sender.
                item.CollectionChanged += FaultQueueCollectionChanged;
            }
        }

        public void AddFaultEventHandler(EventHandler<Fault> eventHandler, FaultPart part, FaultType type)
        {
            faultEventDelegates.AddHandler(GetEventHandlerObject(part, type), eventHandler);
        }

        public void RemoveFaultEventHandler(EventHandler<Fault> eventHandler, FaultPart part, FaultType type)
        {
            faultEventDelegates.RemoveHandler(GetEventHandlerObject(part, type), eventHandler);
        }

        public void AddFaultEventHandler(EventHandler<Fault> eventHandler, FaultPart part)
        {
            faultEventDelegates.AddHandler(GetEventHandlerObject(part), eventHandler);
        }

        public void RemoveFaultEventHandler(EventHandler<Fault> eventHandler, FaultPart part)
        {
            faultEventDelegates.RemoveHandler(GetEventHandlerObject(part), eventHandler);
        }

        protected object GetEventHandlerObject(FaultPart part, FaultType type)
        {
            return faultEventHandlerKeyLexicon[(int)part, (int)type];
        }

        protected object GetEventHandlerObject(FaultPart part)
        {
            // The column one past the last type index is the catch-all slot filled in the
            // constructor.
            return faultEventHandlerKeyLexicon[(int)part, Enum.GetNames(typeof(FaultType)).Length];
        }

        protected static string GetFaultPartName(int i)
        {
            return Enum.GetName(typeof(FaultPart), i);
        }

        protected static string GetFaultTypeName(int i)
        {
            return Enum.GetName(typeof(FaultType), i);
        }
        protected static string GetFaultPartName(FaultPart part)
        {
            return Enum.GetName(typeof(FaultPart), part);
        }

        protected static string GetFaultTypeName(FaultType type)
        {
            return Enum.GetName(typeof(FaultType), type);
        }

        public void NotifyUser(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void RegisterFault(FaultPart part, FaultType type, string logMessage = null, string detail = "")
        {
            // With no message, a default text is built from part, type and detail.
            if (logMessage == null)
            {
                logMessage = "Fault registered in part " + GetFaultPartName(part) + " with type " + GetFaultTypeName(type) + " and detail:" + detail;
            }
            else
            {
                // A detail goes between the part and type prefix and the message, e.g.
                // "A|B|detail|message".
                if (!string.IsNullOrEmpty(detail))
                {
                    logMessage = detail + "|" + logMessage;
                }
                logMessage = GetFaultPartName(part) + "|" + GetFaultTypeName(type) + "|" + logMessage;
            }

            IrwinLogger.Get().Log(typeof(FaultModel), new LogEventInfo(NLog.LogLevel.Error, IrwinLogger.Get().Name, logMessage));

            // Enqueueing into the singleton is what triggers subscriber calls, so the log entry is
            // always written before any handler runs.
            Instance.RegisterFault(new Fault(part, type, detail));
        }

        public void RegisterFault(Fault fault)
        {
            Faults[(int)fault.Part].Enqueue(fault);
        }

        public void ClearFaults()
        {
            foreach (var item in Faults)
            {
                item.Clear();
            }
        }

        private void FaultQueueCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions carry NewItems; changes without them pass through without calling any
            // handler.
            if (e.NewItems != null)
            {
                foreach (Fault item in e.NewItems)
                {
                    CheckAndCallEventHandler(faultEventDelegates[GetEventHandlerObject(item.Part, item.Type)], sender, item);
                    // A fault reaches the part-and-type subscribers first and then the part's
                    // catch-all subscribers.
                    CheckAndCallEventHandler(faultEventDelegates[GetEventHandlerObject(item.Part)], sender, item);
                }
            }
        }

        private void CheckAndCallEventHandler(Delegate eventHandler, object sender, Fault fault)
        {
            if (eventHandler != null)
            {
                // Invoke runs the delegate synchronously on the UI thread, so the enqueueing
                // thread waits until the handlers finish.
                Application.Current.Dispatcher.Invoke(eventHandler, sender, fault);
            }
        }
    }
    /// <summary>
    /// Immutable record of one fault: Part picks the queue and the handler row, and Type picks the
    /// handler column.
    /// </summary>
    public class Fault
    {
        public FaultPart Part { get; }
        public FaultType Type { get; }
        public string Detail { get; }

        public Fault(FaultPart part, FaultType type, string detail = "")
        {
            Part = part;
            Type = type;
            Detail = detail;
        }
    }
}
