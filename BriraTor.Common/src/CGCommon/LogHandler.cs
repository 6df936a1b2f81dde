/*
 * Static broadcast point for log traffic: every LogInfo passed to Log is raised, under one lock,
 * to all subscribed handlers. Each handler hands its subscriber's action to that subscriber's
 * RunCode. Subscribe first removes any earlier subscription of the same CGMsgHandler. The other
 * methods wrap control messages (user name, stop) and build LogInfoMsg objects from a caller
 * object, method, text, level and optional arguments.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.CGCommon
{
    /// <summary>
    /// Keeps the exact delegate instance added to the event, because removing from an event needs
    /// that same instance and the anonymous delegate cannot be rebuilt.
    /// </summary>
    class LogSubscriber
    {
        public LogSubscriber(CGMsgHandler s, EventHandler<LogInfo> h)
        {
            Subscriber = s;
            Handler = h;
        }
        public CGMsgHandler Subscriber { get; private set; }
        public EventHandler<LogInfo> Handler { get; private set; }
    }

    public static class LogHandler
    {
        private static List<LogSubscriber> subscribers = new List<LogSubscriber>();
        /// <summary>
        /// Guards both the event and the subscriber list. Log holds it during dispatch, so
        /// subscription changes wait until the handlers return.
        /// </summary>
        private static object locker = new object();

        public static void Log(LogInfo loginfo)
        {
            lock (locker)
            {
                // The event is null while nobody is subscribed.
                if (handlers != null)
                {
                    handlers(null, loginfo);
                }
            }
        }
        public static void Subscribe(CGMsgHandler logger, Action<LogInfo> action)
        {
            EventHandler<LogInfo> logeventhandler = delegate(object from, LogInfo loginfo)
            {
                handleLog(logger, action, loginfo);
            };
            
            // Called before the lock is taken; replaces an earlier registration for the same
            // logger.
            UnSubscribe(logger);

            lock (locker)
            {
               handlers += logeventhandler;
               subscribers.Add(new LogSubscriber(logger, logeventhandler));
            }
        }

        public static void UnSubscribe(CGMsgHandler logger)
        {
            lock (locker)
            {
                // Only the first match is removed. The break is needed because going on with the
                // foreach after Remove throws InvalidOperationException. An unknown logger changes
                // nothing.
                foreach (LogSubscriber s in subscribers)
                {
                    if (s.Subscriber == logger)
                    {
                        handlers -= s.Handler;
                        subscribers.Remove(s);
                        break;
                    }
                }
            }
        }
        private static event EventHandler<LogInfo> handlers;

        private static void handleLog(CGMsgHandler logger, Action<LogInfo> action, LogInfo loginfo)
        {
            // The action is passed to the subscriber's RunCode instead of being called directly.
            logger.RunCode(() =>
                {
                    action(loginfo);
                });
        }    

        public static void SetUserName(string userName)
        {
            // Broadcast to every subscriber: Log builds its file names from it, and StartupLog
            // calls Stop on it.
            LogInfoSetUserName li = new LogInfoSetUserName(userName);
            Log(li);
        }

        public static void StopAll()
        {
            LogInfoLogStop li = new LogInfoLogStop();
            Log(li);
        }

        public static void Log(object obj, string method, string text, LogLevel logLvl, List<object> args)
        {
            // Module name: empty for null, the string itself when obj is a string, otherwise the
            // runtime type name; e.g. LogError(this, …) from a class Parser gives "Parser".
            if (obj == null)
            {
                Log("", method, text, logLvl, args);
                return;
            }
            Log(obj as string ?? obj.GetType().Name, method, text, logLvl, args);
        }
    
        public static void Log(string module, string method, string text, LogLevel logLvl, List<object> args)
        {
            LogInfoMsg li = new LogInfoMsg();
            li.Module = module;
            li.Method = method;
            // A null args list becomes an empty Arguments list.
            li.Args = new LogInfoMsg.Arguments(args);
            li.LogText = text;
            li.LogLvl = logLvl;

            Log(li);
        }

        // error Log functions

        public static void LogError(object obj, string method, string text)
        {
            // These overloads pack up to three extra values into a new list; the plain form passes
            // null, which ends up as an empty argument list.
            Log(obj, method, text, LogLevel.Error, null);
        }

        public static void LogError(object obj, string method, string text, List<object> args)
        {
            Log(obj, method, text, LogLevel.Error, args);
        }

        public static void LogError(object obj, string method, string text, object obj1)
        {
            Log(obj, method, text, LogLevel.Error, new List<object>() { obj1 } );
        }

        public static void LogError(object obj, string method, string text, object obj1, object obj2)
        {
            Log(obj, method, text, LogLevel.Error, new List<object>() { obj1, obj2 });
        }

        public static void LogError(object obj, string method, string text, object obj1, object obj2, object obj3)
        {
            Log(obj, method, text, LogLevel.Error, new List<object>() { obj1, obj2, obj3 });
        }

        // debug Log functions

        public static void LogDebug(object obj, string method, string text)
        {
            // Same shapes as the error helpers. Log writes these only when its level is Debug,
            // while StartupLog writes them at any level.
            Log(obj, method, text, LogLevel.Debug, null);
        }

        public static void LogDebug(object obj, string method, string text, List<object> args)
        {
            Log(obj, method, text, LogLevel.Debug, args);
        }

        public static void LogDebug(object obj, string method, string text, object obj1)
        {
            Log(obj, method, text, LogLevel.Debug, new List<object>() { obj1 });
        }

        public static void LogDebug(object obj, string method, string text, object obj1, object obj2)
        {
            Log(obj, method, text, LogLevel.Debug, new List<object>() { obj1, obj2 });
        }

        public static void LogDebug(object obj, string method, string text, object obj1, object obj2, object obj3)
        {
            Log(obj, method, text, LogLevel.Debug, new List<object>() { obj1, obj2, obj3 });
        }
    }
}
