/*
 * Holds shared base types: a reader for assembly metadata, an exception that logs itself, a
 * database object with a save and delete workflow, an abstract transaction, and a message layer
 * that runs delegates on a SynchronizationContext or on a dedicated worker thread. A CGObject
 * compares itself with its Original to decide whether SaveToDb adds, changes or does nothing. When
 * a CGTransaction is given, the object's cache update and static events wait until that
 * transaction's Commit raises OnCommited. CGMsgHandler wraps delegates in EventMsg or Request
 * objects and posts them to a context, and a request blocks the caller until the target thread
 * replies, throws, or the timeout passes. CGThread supplies its own CGSyncContext, whose worker
 * thread drains a blocking queue in order and passes exceptions to the owning handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.ComponentModel;


namespace BriraTor.CGCommon
{
    /// <summary>
    /// Reads metadata of one assembly. The attribute-based properties return the value of the first
    /// matching attribute, or an empty string when the assembly is null or has no such attribute.
    /// The version and file properties go through the assembly's name and the file it was loaded
    /// from.
    /// </summary>
    public class AssemblyInfo
    {
        System.Reflection.Assembly assembly;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ass"></param>
        public AssemblyInfo(System.Reflection.Assembly ass)
        {
            assembly = ass;
        }

        /// <summary>
        /// Gets the title of the assembly.
        /// </summary>
        public string Title
        {
            get
            {
                string title = string.Empty;

                if (assembly != null)
                {
                    //Get all Title attributes on assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    //If there is atleast one Title attribute  
                    if (attributes != null && attributes.Length > 0)
                    {
                        // With inherit set to false, only attributes declared on the assembly
                        // itself count; the first one in the returned array is used. The other
                        // attribute properties below follow the same pattern.
                        title = ((AssemblyTitleAttribute)attributes[0]).Title;
                    }
                }
                return title;
            }

        }

        /// <summary>
        /// Gets the description of the assembly.
        /// </summary>
        public string Description
        {
            get
            {
                string description = string.Empty;

                if (assembly != null)
                {
                    //Get all Description attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    //If there aint no Description attribute, return string.empty  
                    if (attributes != null && attributes.Length > 0)
                    {
                        description = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                    }
                }
                return description;
            }
        }

        /// <summary>
        /// Gets the name of the company of the assembly.
        /// </summary>
        public string Company
        {
            get
            {
                string company = string.Empty;

                if (assembly != null)
                {
                    //Get all Company attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    //If there aint no Company attribute, return empty string.  
                    if (attributes != null && attributes.Length > 0)
                    {
                        company = ((AssemblyCompanyAttribute)attributes[0]).Company;
                    }
                }
                return company;
            }
        }

        /// <summary>
        /// Gets the product of the assembly.
        /// </summary>
        public string Product
        {
            get
            {
                string product = string.Empty;

                if (assembly != null)
                {
                    //Get all Product attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    //If there aint no Product attribute, return empty string.  
                    if (attributes != null && attributes.Length > 0)
                    {
                        product = ((AssemblyProductAttribute)attributes[0]).Product;
                    }
                }
                return product;
            }
        }

        /// <summary>
        /// Gets the copyright of the assembly.
        /// </summary>
        public string Copyright
        {
            get
            {
                string copyright = string.Empty;

                if (assembly != null)
                {
                    //Get all Copyright attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    //If there aint no Copyright attribute, return empty string.  
                    if (attributes != null && attributes.Length > 0)
                    {
                        copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                    }
                }
                return copyright;
            }
        }

        /// <summary>
        /// Gets the trademark of the assembly.
        /// </summary>
        public string Trademark
        {
            get
            {
                string trademark = string.Empty;

                if (assembly != null)
                {
                    //Get all Trademark attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                    //If there aint no Trademark attribute, return empty string.  
                    if (attributes != null && attributes.Length > 0)
                    {
                        trademark = ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
                    }
                }
                return trademark;
            }
        }

        /// <summary>
        /// Gets the assembly version.
        /// </summary>
        public string AssemblyVersion
        {
            get
            {
                return assembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        public string FileVersion
        {
            get
            {
                // Reads the version resource of the file at assembly.Location, so the result
                // depends on the file on disk rather than on assembly attributes.
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                return fileVersion.FileVersion;
            }
        }

        /// <summary>
        /// Value of the assembly's GuidAttribute from System.Runtime.InteropServices, or empty when
        /// there is none.
        /// </summary>
        public string Guid
        {
            get
            {
                string guid = string.Empty;

                if (assembly != null)
                {
                    //Get all Guid attributes on this assembly  
                    object[] attributes = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
                    //If there aint no Guid attribute, return empty string.  
                    if (attributes != null && attributes.Length > 0)
                    {
                        guid = ((GuidAttribute)attributes[0]).Value;
                    }

                }

                return guid;
            }
        }

        public string FileName
        {
            get
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                // OriginalFilename is the name stored in the version resource, not the current
                // file name; FilePath returns the actual path instead.
                return fileVersion.OriginalFilename;
            }
        }

        public string FilePath
        {
            get
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                // FileVersionInfo.FileName is the full path of the file whose version resource was
                // read.
                return fileVersion.FileName;
            }
        }

    }


    /// <summary>
    /// Exception with a numeric ErrorCode that is appended to its message. It logs itself through
    /// LogHandler as soon as it is constructed, so any instance creates a log entry even if it is
    /// caught later.
    /// </summary>
    public class CGException : Exception
    {
        public int ErrorCode { get; private set; }

        /// <summary>
        /// The runtime type name of source becomes the module name, so source must not be null
        /// because GetType is called on it.
        /// </summary>
        public CGException(object source, string method, int code, string msg = "", Exception innerException = null)
            : this(source.GetType().Name, method, code, msg, innerException){}

        public CGException(string module, string method, int code, string msg = "", Exception innerException = null)
            : base(CGException.Format(msg, code), innerException)
        {
            ErrorCode = code;
            // Message is already formatted here: msg "Request timed out." with code 0 gives "An
            // exception occured. Msg = Request timed out. [0]".
            string LogMsg = "An exception occured. Msg = " + Message;
            // The inner exception goes to the logger only when there is one, which selects the
            // matching LogError overload.
            if (innerException == null)
                LogHandler.LogError(module, method, LogMsg);
            else
                LogHandler.LogError(module, method, LogMsg, innerException);
        }

        /// <summary>
        /// Appends the code in brackets: ("Disk full", 7) gives "Disk full [7]", and an empty msg
        /// gives " [7]" with a leading space.
        /// </summary>
        public static String Format(String msg, Int32 code)
        {
            return msg + string.Format(" [{0}]", code);
        }
    }

    /// <summary>
    /// Exception for logging failures that always carries error code 14054. Because the base
    /// constructor logs, creating one also writes a log entry.
    /// </summary>
    public class CGLogException : CGException
    {
        public const Int32 ERROR_NUM_noLogg = 14054;

        public CGLogException(object source, string method, string msg, Exception innerException)
            : base(source, method, ERROR_NUM_noLogg, msg, innerException){}
    }

    /// <summary>
    /// Base for objects stored in the database, identified by DbName and shown under GuiName.
    /// Subclasses supply AddToDb, ChangeInDb, DelInDb and the cache methods. This class uses
    /// Original to decide which of them a save needs, then runs the cache step and static events
    /// either at once or after a transaction commits.
    /// </summary>
    [Serializable]
    public class CGObject
    {
        /// <summary>
        /// Saved in db OK
        /// </summary>
        public string DbName { get; set; }
        /// <summary>
        /// Name when shown on the GUI
        /// </summary>
        public string GuiName { get; set; }

        /// <summary>
        /// Id is a numeric view of DbName. DbName "42" reads as 42, and setting Id = 7 stores "7".
        /// A DbName such as "" or "abc" makes the getter throw.
        /// </summary>
        public int Id {
            get
            {
                if (Int32.TryParse(DbName, out int id))
                    return id;
                else
                    throw new Exception("Cannot convert DbName to an Id");
            }
            set => DbName = value.ToString();
        }

        public SaveStatus DbSaveStatus
        {
            get
            {
                // An object with no Original is always treated as New. Only the cache methods of a
                // subclass set Original.
                if (Original == null)
                    return SaveStatus.New;
                else
                {
                    // Changed versus Saved depends on SameContent. A subclass that adds persisted
                    // fields has to compare them there, or edits to those fields report Saved.
                    if (DiffFromOriginal())
                        return SaveStatus.Changed;
                    else
                        return SaveStatus.Saved;
                }
            }
        }

        /// <summary>
        /// A new object has no Original, so its first SaveToDb takes the add path.
        /// </summary>
        public CGObject(string dbName = "", string guiName = "")
        {
            DbName = dbName;
            GuiName = guiName;
            Original = null;
        }

        /// <summary>
        /// Sets DbName through the Id setter, so id 5 becomes DbName "5".
        /// </summary>
        public CGObject(int id, string guiName)
        {
            Id = id;
            GuiName = guiName;
            Original = null;
        }

        /// <summary>
        /// Comparison that tolerates null: two nulls are equal, a null and a non-null are not, and
        /// otherwise the first object's virtual SameContent decides.
        /// </summary>
        public static Boolean SameContent(CGObject o1, CGObject o2)
        {
            if (o1 != null)
                return o1.SameContent(o2);
            else
                return o2 == null;
        }

        /// <summary>
        /// Compares only DbName and GuiName, and returns false for null or for any object that is
        /// not a CGObject. Overrides should add their own fields, in step with what CopyFields
        /// copies.
        /// </summary>
        public virtual Boolean SameContent(Object obj)
        {
            CGObject o = obj as CGObject;
            return o != null && DbName == o.DbName && GuiName == o.GuiName;
        }

        /// <summary>
        /// These events are static, so a subscriber hears about every CGObject of every subclass;
        /// both the sender and the event args carry the affected object.
        /// </summary>
        public static event EventHandler<CGObjSavedEventArgs> AddedToDb;
        public static event EventHandler<CGObjSavedEventArgs> ChangedInDb;
        public static event EventHandler<CGObjSavedEventArgs> DeletedInDb;

        /// <summary>
        /// Copies the template's state into this object, including its Original reference.
        /// Subclasses with more fields override it so that ChangeInCache keeps Original in step.
        /// </summary>
        protected virtual void CopyFields(CGObject template)
        {
            DbName = template.DbName;
            GuiName = template.GuiName;
            Original = template.Original;
        }

        /// <summary>
        /// Deletes the obect from the db, and the local saved object.
        /// </summary>
        public void DeleteAndSave(CGTransaction transaction = null)
        {
            // DeleteAndSave does not check DbSaveStatus, so DelInDb runs whatever state the object
            // is in. Without a transaction the cache removal and DeletedInDb event follow at once.
            // With a transaction they wait for Commit, and a Rollback means they never run.
            this.Transaction = transaction;
            DelInDb();
            if (Transaction == null)
                handleDeleted(this, null);
            else
                this.Transaction.OnCommited += handleDeleted;
        }

        /// <summary>
        /// Saves the changes to the db
        /// </summary>
        public void SaveToDb(CGTransaction transaction = null)
        {
            // Storing the transaction first makes it available to AddToDb or ChangeInDb through
            // the protected Transaction property.
            Transaction = transaction;
            switch (DbSaveStatus)
            {
                // Saved means SameContent matches Original, so no database work is done and no
                // event is raised.
                default:
                    return;

                case SaveStatus.New:
                    AddToDb();
                    // If AddToDb throws, neither the cache step nor the event runs. With a
                    // transaction, the handler is attached to OnCommited and runs only when Commit
                    // raises it.
                    if (Transaction == null)
                        handleAdded(this, null);
                    else
                        Transaction.OnCommited += handleAdded;
                    break;

                case SaveStatus.Changed:
                    ChangeInDb();
                    if (Transaction == null)
                        handleChanged(this, null);
                    else
                        this.Transaction.OnCommited += handleChanged;

                    break;
            }
        }

        /// <summary>
        /// To be implemted in the custom object class. Called after AddToDb was successful.
        /// </summary>
        protected virtual void AddToCache()
        {
            // Reached from handleAdded after the database add has already succeeded, so a subclass
            // that saves new objects has to override it.
            throw new System.NotImplementedException();
        }

        protected virtual void AddToDb()
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Used for updating the local data of the present object. Should be overriden if inherited data are added
        /// </summary>
        protected virtual void ChangeInCache()
        {
            // Copies this object's current fields into Original, so the next DbSaveStatus compares
            // equal and reports Saved. This is reached from the Changed path, where Original is
            // not null.
            Original.CopyFields(this);
        }

        /// <summary>
        /// Needs to be implemented in all subclasses
        /// </summary>
        protected virtual void ChangeInDb()
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Needs to be implemented in all subclasses
        /// </summary>
        protected virtual void DelInDb()
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// True whenever SameContent with Original fails, which includes the case where Original is
        /// null.
        /// </summary>
        protected Boolean DiffFromOriginal()
        {
            return !this.SameContent(Original);
        }

        /// <summary>
        /// Snapshot of the state last known to be saved in the database; DbSaveStatus compares
        /// against it.
        /// </summary>
        protected CGObject Original { get; set; }

        /// <summary>
        /// To be implemted in the custom object class. Called after DeleteFromDb was successful.
        /// </summary>
        protected virtual void RemoveFromCache()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Set for one save or delete; each completion handler clears it after the cache step and
        /// event.
        /// </summary>
        protected CGTransaction Transaction { get; set; }

        /// <summary>
        /// Runs after the database add, either directly or from the transaction's OnCommited. The
        /// cache step comes first and then the static event, so subscribers are notified after the
        /// cache has been updated; Transaction is cleared last.
        /// </summary>
        private void handleAdded(Object sender, EventArgs e)
        {
            AddToCache();
            if (AddedToDb != null)
                AddedToDb(this, new CGObjSavedEventArgs(this, SaveEvent.Added));
            Transaction = null;
        }

        private void handleChanged(Object sender, EventArgs e)
        {
            ChangeInCache();
            if (ChangedInDb != null)
                ChangedInDb(this, new CGObjSavedEventArgs(this, SaveEvent.Changed));
            Transaction = null;
        }

        private void handleDeleted(Object sender, EventArgs e)
        {
            RemoveFromCache();
            if (DeletedInDb != null)
                DeletedInDb(this, new CGObjSavedEventArgs(this, SaveEvent.Deletet));
            Transaction = null;
        }
    }

    /// <summary>
    /// Event data for the static save events: the object concerned and whether it was Added,
    /// Changed or Deletet.
    /// </summary>
    public class CGObjSavedEventArgs : EventArgs
    {
        public CGObjSavedEventArgs(CGObject obj, SaveEvent saveEvent)
        {
            Object = obj;
            Event = saveEvent;
        }

        public CGObject Object { get; private set; }

        public SaveEvent Event { get; private set; }
    }

    /// <summary>
    /// Wraps a database transaction in three abstract steps. DoBegin is called from this
    /// constructor, so it runs before any subclass constructor body has set that subclass's own
    /// fields.
    /// </summary>
    public abstract class CGTransaction
    {
        public event EventHandler OnCommited;

        public CGTransaction()
        {
            DoBegin();
        }

        /// <summary>
        /// DoCommit runs first, and OnCommited is raised only after it returns. If the commit
        /// throws, the deferred CGObject cache updates and events do not happen.
        /// </summary>
        public void Commit()
        {
            DoCommit();
            if (OnCommited != null)
                OnCommited(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rollback raises no event, so handlers attached by SaveToDb or DeleteAndSave never run
        /// and those objects' caches stay as they were.
        /// </summary>
        public void Rollback()
        {
            DoRollback();
        }

        protected abstract void DoBegin();
        protected abstract void DoCommit();
        protected abstract void DoRollback();
    }

    /// <summary>
    /// List of CGObjects looked up by DbName. GetByDBName returns the first match, or null when
    /// there is none. RemoveByDBName removes every match and reports whether at least one was
    /// removed.
    /// </summary>
    public class CGObjectList<T> : List<T> where T : CGObject
    {
        public T GetByDBName(string dbName)
        {
            return Find(o => o.DbName == dbName);
        }

        public Boolean RemoveByDBName(string dbName)
        {
            return 0 < RemoveAll(o => o.DbName == dbName);
        }
    }

    /// <summary>
    /// Runs delegates on a SynchronizationContext by posting message objects to it. RunCode posts
    /// and returns at once; Call posts a request and blocks the calling thread until the target
    /// thread replies or the timeout runs out.
    /// </summary>
    public class CGMsgHandler
    {
        /// <summary>
        /// 30000 ms, which is 30 seconds, the default limit for a blocking Call.
        /// </summary>
        protected internal const Double DefaultTimeoutMilliSec = 30000;

        private SynchronizationContext fSyncContext;
        private Double fTimeout;

        public CGMsgHandler(SynchronizationContext context = null, Double timeoutMilliSec = DefaultTimeoutMilliSec)
        {
            // Without an explicit context, the handler binds to the context of the thread that
            // constructs it, so it should be created on the thread that is meant to run the posted
            // code. If that thread has no context, fSyncContext is null.
            if (context == null)
                fSyncContext = SynchronizationContext.Current; // Det här trädet
            else
                fSyncContext = context;                        // Context angivet

            fTimeout = timeoutMilliSec;
        }

        /// <summary>
        /// Sends a request to the target object. Does not return untill after the object is finished with the request.
        /// Any exception thrown in the receiving thread, is rethrown in the sending thread. 
        /// </summary>
        /// <param name="d">A delegate executed in the target thread.</param>
        /// <param name="msg">Argument given to the delegate function.</param>
        public Object Call(SendOrPostCallback d, Object msg)
        {
            // The request carries this handler's timeout. The callback returns nothing, so Call
            // returns null once it has completed.
            SimpleRequest reqMsg = new SimpleRequest(d, msg, Timeout);
            return Call(reqMsg);
        }

        /// <summary>
        /// Makes the calling function send a message to itself and then return immediately.
        /// Required for slow loading of objects from database in GUI.
        /// </summary>
        /// <param name="action">Action method to be performed when message is received.
        /// The action method may therefore not have parameters.</param>
        public void RunCode(Action action)
        {
            // Posting to the caller's own context queues the action behind whatever is already
            // pending, so the current method finishes before the action runs.
            EventMsg eMsg = new EventMsg(action);
            Post(eMsg);
        }

        public void RunCode(Action<string> action, string s)
        {
            EventMsg<string> eMsg = new EventMsg<string>(action, s);
            Post(eMsg);
        }

        protected SynchronizationContext SyncContext
        {
            get { return fSyncContext; }
        }

        protected Double Timeout
        {
            get { return fTimeout; }
        }

        /// <summary>
        /// Local member function used by all Call member functions.
        /// </summary>
        /// <param name="msg"></param>
        protected Object Call(Request msg)
        {
            if (msg == null)
                throw new ArgumentNullException();

            // Posts first and then blocks. GetResult throws, in this thread, either the target
            // thread's exception or a timeout exception.
            Post(msg);
            return msg.GetResult();
        }

        protected void Post(EventMsg msg)
        {
            // A request posted from its own target thread would block in GetResult and never reach
            // the queued message, so it is refused. Posting a plain EventMsg to the same thread is
            // allowed.
            if (msg is Request && SynchronizationContext.Current == SyncContext)
                throw new CGException(this, "Post", 0, "Thread can not send request to itself.");

            // The message travels as the state object and is cast back on the target thread, where
            // Execute runs. A Request's Execute catches and stores exceptions, while a plain
            // EventMsg lets them propagate on the target thread.
            SyncContext.Post((state) => (state as EventMsg).Execute(), msg);
        }


        /// <summary>
        /// Base message that wraps a parameterless action, which Execute runs on the receiving
        /// thread.
        /// </summary>
        protected class EventMsg : EventArgs
        {
            private Action fAction;

            public EventMsg(Action action)
            {
                fAction = action;
            }

            public EventMsg(EventHandler action, Object sender)
            {
                // The handler is called with the given sender and null event args.
                fAction = () => action(sender, null);
            }

            protected void Log(string method, List<Object> args, string text, LogLevel logLvl)
            {
                // The module name is the runtime type name of the message, so subclasses log under
                // their own names.
                LogInfoMsg li = new LogInfoMsg()
                {
                    Module = this.GetType().Name,
                    Method = method,
                    Args = new LogInfoMsg.Arguments(args),
                    LogText = text,
                    LogLvl = logLvl
                };
                LogHandler.Log(li);
            }

            internal virtual void Execute()
            {
                fAction();
            }
        }

        /// <summary>
        /// Message that hands a result or exception back to a waiting sender. locker guards reply,
        /// exception and replyReady, and Monitor.PulseAll wakes the thread blocked in GetResult.
        /// </summary>
        protected abstract class Request : EventMsg
        {
            private Object reply;
            private Exception exception;
            private Object locker = new Object();
            private Boolean replyReady;

            /// <summary>
            /// No action is given because Execute is overridden to call Run instead.
            /// </summary>
            public Request(Double timelimit) : base((Action)null)
            {
                Timelimit = timelimit;
            }

            /// <summary>
            /// On success, Run has to call Reply itself; only the failure path is completed here,
            /// by storing the exception and marking the reply ready so the sender rethrows it.
            /// </summary>
            internal sealed override void Execute()
            {
                try
                {
                    Run();
                }
                catch (Exception e)
                {
                    lock (locker)
                    {
                        exception = e;
                        replyReady = true;
                        Monitor.PulseAll(locker);
                    }
                }
            }

            public abstract void Run();

            public void Reply(Object result)
            {
                lock (locker)
                {
                    reply = result;
                    replyReady = true;
                    Monitor.PulseAll(locker);
                }
            }

            /// <summary>
            /// In milliseconds: 30000 becomes a 30 s wait in GetResult.
            /// </summary>
            public Double Timelimit { get; set; }

            private TimeSpan timespan
            {
                get { return TimeSpan.FromMilliseconds(Timelimit); }
            }

            public Object GetResult()
            {
                Object result;
                lock (locker)
                {
                    // The wait happens only when no reply has arrived yet, so a reply that lands
                    // before GetResult is called is not lost. If the time limit runs out first,
                    // the request has not finished, and that is thrown.
                    if (!replyReady)
                        Monitor.Wait(locker, timespan);
                    if (!replyReady)
                        throw new CGException(this, "GetResult", 0, "Request timed out.");

                    // The exception caught on the target thread is rethrown here with throw, which
                    // resets its stack trace to this point.
                    if (exception != null)
                        throw exception;

                    result = reply;
                }
                return result;
            }
        }

        /// <summary>
        /// Request for a callback with no result. Run calls it and replies null, which only
        /// releases the waiting caller.
        /// </summary>
        protected class SimpleRequest : Request
        {
            private SendOrPostCallback action;
            private Object arg;

            public SimpleRequest(SendOrPostCallback callback, Object argument, Double timelimit) : base(timelimit)
            {
                action = callback;
                arg = argument;
            }

            public override void Run()
            {
                action(arg);
                Reply(null);
            }
        }

        /// <summary>
        /// Request whose handler result is returned, typed, by the hiding GetResult below.
        /// </summary>
        protected class Request<TResult> : Request
        {
            private Func<TResult> handle;

            public Request(Func<TResult> handler, Double timelimit) : base(timelimit)
            {
                handle = handler;
            }

            public override void Run()
            {
                // With a null handler Run gives no reply, so GetResult waits for a Reply from
                // elsewhere until the time limit runs out, and then throws.
                if (handle != null)
                    Reply(handle());
            }

            /// <summary>
            /// new hides the base method, so this typed version is used only through a
            /// Request&lt;TResult&gt; reference.
            /// </summary>
            new public TResult GetResult()
            {
                // The cast can only fail when the reply is null and TResult is a value type. That
                // happens when null is replied.
                return (TResult)base.GetResult();
            }

            public void Reply(TResult result)
            {
                base.Reply(result);
            }
        }

        protected class EventMsg<T> : EventMsg
        {
            /// <summary>
            /// Binds the argument into a closure so that the base action needs none. The argument
            /// is fixed when the message is created, not when it runs.
            /// </summary>
            public EventMsg(Action<T> action, T arg)
                : base(() => action(arg))
            {
            }
        }

        protected class EventMsg<T1, T2> : EventMsg
        {
            public EventMsg(Action<T1, T2> action, T1 arg1, T2 arg2)
                : base(() => action(arg1, arg2))
            {
            }
        }

        /// <summary>
        /// Adapts a one-argument handler to the parameterless Func expected by
        /// Request&lt;TResult&gt;.
        /// </summary>
        protected class Request<T, TResult> : Request<TResult>
        {
            public Request(Func<T, TResult> handler, T args, Double timelimit) :
                base(() => handler(args), timelimit)
            {
            }
        }

        /// <summary>
        /// Adapts a two-argument handler the same way, fixing both arguments at construction.
        /// </summary>
        protected class Request<T1, T2, TResult> : Request<TResult>
        {
            public Request(Func<T1, T2, TResult> handler, T1 arg1, T2 arg2, Double timelimit) :
                base(() => handler(arg1, arg2), timelimit)
            {
            }
        }
    }

    /// <summary>
    /// Message handler with its own worker thread. The context it posts to is a new CGSyncContext,
    /// so everything passed to RunCode or Call runs in order on that thread, not on the caller's.
    /// </summary>
    public class CGThread : CGMsgHandler
    {
        public CGThread(CGMsgHandler owner, Boolean CreateStarted, Double timeoutMilliSec = DefaultTimeoutMilliSec) :
            base(new CGSyncContext(timeoutMilliSec), timeoutMilliSec)
        {
            Owner = owner;
            // The context's queue only stores messages. This handler is what runs them; without
            // it, HandleNextMsg would drop each message it takes.
            Context.EventHandler += (from, msg) => (msg as EventMsg).Execute();
            Context.IsBackground = true;
            // Exceptions from plain messages go to handleException, and OnClose is set as Closing,
            // which runs when the worker thread exits.
            Context.OnException = handleException;
            Context.Closing = OnClose;
            // With CreateStarted false, messages posted before Start wait in the queue.
            if (CreateStarted)
                Start();
        }

        public virtual void Start()
        {
            Context.Start();
        }

        /// <summary>
        /// Stop is queued like any message, so messages already posted run before the thread ends.
        /// </summary>
        public virtual void Stop()
        {
            Context.Stop();
        }

        public Boolean IsAlive
        {
            get { return Context.IsAlive; }
        }

        protected CGSyncContext Context
        {
            get { return SyncContext as CGSyncContext; }
        }

        protected virtual void handleException(Exception e)
        {
            // With an owner, the exception is rethrown as a message on the owner's context and the
            // worker loop carries on. Without an owner, it is logged and thrown out of the loop,
            // which ends the worker thread.
            if (Owner != null)
                Owner.RunCode(() => { throw e; });
            else
            {
                LogHandler.LogError(this, "handleException", "Unhandled exception. Thread will terminate.", e);
                throw e;
            }
        }

        protected virtual void OnClose() { }

        protected CGMsgHandler Owner { get; set; }

        /// <summary>
        /// SynchronizationContext backed by one dedicated thread and an unbounded blocking queue.
        /// locker guards the callback properties, and tLocker guards fThread, which becomes null
        /// once the thread has exited.
        /// </summary>
        protected class CGSyncContext : SynchronizationContext
        {
            private Action fClosing;
            private EventHandler<EventMsg> fEventHandler;
            private Double fTimeout;
            private Action<Exception> fOnException;
            private Thread fThread;
            private Object locker = new Object();
            private Object tLocker = new Object();
            private BlockingCollection<EventMsg> EventQueue = new BlockingCollection<EventMsg>(new ConcurrentQueue<EventMsg>());

            public CGSyncContext(Double timeout)
            {
                fTimeout = timeout;
                // The thread is created here but not started; Start begins the loop in Execute.
                fThread = new Thread(Execute);
            }

            public Boolean IsBackground
            {
                get { return Thread.IsBackground; }
                set { Thread.IsBackground = value; }
            }

            public Double Timeout
            {
                get { return fTimeout; }
            }

            public Boolean IsAlive
            {
                get
                {
                    Boolean result;
                    lock (tLocker)
                    {
                        // False before Start, and false again after exit because fThread is then
                        // null.
                        result = fThread != null && fThread.IsAlive;
                    }
                    return result;
                }
            }

            public override void Post(SendOrPostCallback d, Object state)
            {
                //Transform SendOrPostCallback to Action.
                EventMsg eMsg = new EventMsg(() => d(state));
                // Add returns at once on this unbounded collection; the message waits until the
                // worker thread takes it.
                EventQueue.Add(eMsg);

            }

            public override void Send(SendOrPostCallback d, Object state)
            {
                SimpleRequest reply = new SimpleRequest(d, state, Timeout);
                EventQueue.Add(reply);
                // The reply is used only to block until the delegate has finished; if the context's
                // timeout runs out first, that is thrown. Calling Send from the worker thread itself
                // would block until that timeout.
                reply.GetResult();
            }

            public void Start()
            {
                lock (tLocker)
                {
                    // After the thread has exited, fThread is null, so Start does nothing and the
                    // context cannot be restarted.
                    if (fThread != null)
                        fThread.Start();
                }
            }

            public void Stop()
            {
                // The abort runs inside the worker thread when this message is reached. The
                // resulting ThreadAbortException passes the inner catch, and the finally block in
                // Execute runs Closing.
                EventQueue.Add(new EventMsg(() => Thread.Abort()));
            }

            /// <summary>
            /// Each callback property is read and written under locker, so a reader gets either the
            /// old or the new delegate.
            /// </summary>
            public Action Closing
            {
                get
                {
                    Action result;
                    lock (locker)
                    {
                        result = fClosing;
                    }
                    return result;
                }
                set
                {
                    lock (locker)
                    {
                        fClosing = value;
                    }
                }
            }

            public EventHandler<EventMsg> EventHandler
            {
                get
                {
                    EventHandler<EventMsg> result;
                    lock (locker)
                    {
                        result = fEventHandler;
                    }
                    return result;
                }
                set
                {
                    lock (locker)
                    {
                        fEventHandler = value;
                    }
                }
            }

            public Action<Exception> OnException
            {
                get
                {
                    Action<Exception> result;
                    lock (locker)
                    {
                        result = fOnException;
                    }
                    return result;
                }
                set
                {
                    lock (locker)
                    {
                        fOnException = value;
                    }
                }
            }

            protected Thread Thread
            {
                get
                {
                    Thread result;
                    lock (tLocker)
                    {
                        result = fThread;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Worker loop. Setting the context makes SynchronizationContext.Current on this thread
            /// refer to it, which is how CGMsgHandler.Post recognises a request sent from this
            /// thread to itself.
            /// </summary>
            protected virtual void Execute()
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(this);

                    // IsAlive stays true while this loop runs on the thread, so the loop ends
                    // through an exception: the abort from Stop, an error that OnException
                    // rethrows, or one rethrown when no handler is set.
                    while (IsAlive)
                    {
                        try
                        {
                            HandleNextMsg();
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            // When OnException returns normally, the loop continues with the next
                            // message.
                            if (OnException != null)
                                OnException(e);
                            else throw;
                        }
                    }
                }
                finally
                {
                    // Closing runs on the worker thread before fThread is cleared, so IsAlive can
                    // still read true inside it.
                    Action closing = Closing;
                    if (closing != null)
                        closing();
                    lock (tLocker)
                    {
                        fThread = null;
                    }
                }
            }

            private void HandleNextMsg()
            {
                // Take blocks the worker thread while the queue is empty, and messages are handled
                // one at a time in the order they were added.
                EventMsg msg = EventQueue.Take();

                if (EventHandler != null)
                    EventHandler(this, msg);
            }
        }
    }
}
