using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BriraTor.CGCommon;
using System.Globalization;

namespace BriraTor.Registry
{
  /// <summary>
  /// Static constructor syncs machine-wide settings into the current user's hive once per process;
  /// later reads come from the cached objects.
  /// </summary>
  public static class CGRegistry
  {
    //Used for both storing in user- and machine registry
    internal const string KEY_BRIRATOR_PATH = @"SOFTWARE\BriraTor\";

    /*CONNECTIONS*/
    internal const string KEY_CONN_PATH = @"SOFTWARE\BriraTor\Connections\";
    internal const string KEY_CONN_NAME = @"Connections";
    internal const string VALUE_DEFAULT_CONNECTION = @"DefaultConnection";
    internal const string VALUE_PORT = @"Port";
    internal const string VALUE_UPDATE_CONNECTION_ENDPOINTS = @"AutoUpdateEndpoints";

    /*LOGGING*/
    internal const string KEY_LOG_PATH = @"SOFTWARE\BriraTor\Logging\";
    internal const string KEY_LOG_NAME = @"Logging";
    internal const string VALUE_LOGSIZE = @"LogSize";
    internal const string VALUE_LOGFILEPATH = @"LogFilePath";
    internal const string VALUE_NO_OF_LOGFILES = @"NoOfLogFiles";
    internal const string VALUE_LOGLEVEL = @"LogLevel";

    internal const LogLevel DEFAULT_LOG_LEVEL = LogLevel.Debug;
    internal const int DEFAULT_NO_OF_LOG_FILES = 2;
    internal const int DEFAULT_LOG_SIZE = 500;
    internal const string DEFAULT_LOGFILEPATH_TEXT = @"%APPDATA%\BriraTor";



    /*USER SETTINGS*/

    internal const string KEY_LAST_SESSION_PATH = @"SOFTWARE\BriraTor\{0}\GUI\LastSession\";
    internal const string VALUE_LATEST_USERNAME = @"UserId";

    /*UPDATE TIMESTAMPS*/
    internal const string VALUE_LATEST_UPDATE_TIMESTAMP = @"LatestUpdate";
    internal const string VALUE_LATEST_SYNC_TIMESTAMP = @"LatestSyncToLocalMachine";

    #region Get information
    /*PROPERTIES*/
    public static Connections Connections { get { return connections; } }
    public static LogSettings LogSettings { get { return logSettings; } }
    /// <summary>
    /// Returns "" when no session key exists for that application.
    /// </summary>
    public static string GetLatestUserId(string appName)
    {
      string keyPath = string.Format(KEY_LAST_SESSION_PATH, appName);

      var currentUser = Microsoft.Win32.Registry.CurrentUser;
      var lastSession = currentUser.OpenSubKey(keyPath);

      if (lastSession != null)
      {
        var userId = (string)lastSession.GetValue(VALUE_LATEST_USERNAME, "");
        lastSession.Close();
        return userId;
      }

      return "";
    }

    public static void SetLatestUserId(string appName, string agentName)
    {
      string keyPath = string.Format(KEY_LAST_SESSION_PATH, appName);

      var currentUser = Microsoft.Win32.Registry.CurrentUser;
      // CreateSubKey creates the path if missing, so this works on first run.
      var lastSession = currentUser.CreateSubKey(keyPath);
      lastSession.SetValue(VALUE_LATEST_USERNAME, agentName);
      lastSession.Close();
    }
    /*PROPERTIES END*/
    #endregion

    /// <summary>
    /// This is somewhat complex   
    /// if the timestamp at the current user and on the local machine is not assigned, the values are determined to have not yet been copied and is copied in a straightforward way
    /// --if the timestamp on the localmachine region in the registry is mor recent than the one at the current user the copying process is run for all the keys
    /// ------afterwards the connections at the currentuser (if any) are deleted, if the local machine has connections, and new connectionobjects are created so VS is forced to update
    /// --if the timestamp is the same as that at the current user all copy operations are run through separately for each key
    /// ------if a key has been deleted all information about the key is copied
    /// ------if a key is assigned the copy process is only triggered if the assigned value on either the machine or the current user is ""
    /// ------afterwards connections objects are recreated so VS is forced to update (must be done if a value has been set to "")
    /// </summary>
    static CGRegistry()
    {
      var currentUser = Microsoft.Win32.Registry.CurrentUser;

      connections = new Connections();
      logSettings = new LogSettings();

      var briraTorKeyMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KEY_BRIRATOR_PATH);
      // No machine settings means nothing is copied and the objects reflect only the user's hive.
      if (briraTorKeyMachine == null)
        return;


      var timestampMachine = (string)briraTorKeyMachine.GetValue(VALUE_LATEST_UPDATE_TIMESTAMP, "");
      briraTorKeyMachine.Close();

      if (string.IsNullOrWhiteSpace(timestampMachine))
        return;

      // Both timestamps must match this exact format or ParseExact throws inside the static
      // constructor.
      var tickmachine = DateTime.ParseExact(timestampMachine, @"yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

      var forceSync = false;

      var briraTorKeyuser = currentUser.OpenSubKey(KEY_BRIRATOR_PATH);

      // A user with no settings key gets everything copied.
      if (briraTorKeyuser == null)
      {
        Debug.WriteLine("Creating folder in registry");
        briraTorKeyuser = currentUser.CreateSubKey(KEY_BRIRATOR_PATH);
        briraTorKeyuser.Close();
        forceSync = true;
      }
      else
      {

        var timestampUser = (string)briraTorKeyuser.GetValue(VALUE_LATEST_SYNC_TIMESTAMP, "");
        briraTorKeyuser.Close();

        if (!string.IsNullOrWhiteSpace(timestampUser))
        {
          var tickuser = DateTime.ParseExact(timestampUser, @"yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

          // Only a strictly newer machine timestamp forces a full copy; equal stamps fall to the
          // per-setting fill below.
          if (tickmachine > tickuser)
          {
            forceSync = true;
          }
        }
        else
        {
          forceSync = true;
        }

      }

      if (forceSync == true)
      {
        Debug.WriteLine("Force sync due to update from sysadmin or before copy for all keys");
        CopyConnections(timestampMachine);
        CopyLogSetting(VALUE_LOGFILEPATH, timestampMachine);
        CopyLogSetting(VALUE_LOGLEVEL, timestampMachine);
        CopyLogSetting(VALUE_LOGSIZE, timestampMachine);
        CopyLogSetting(VALUE_NO_OF_LOGFILES, timestampMachine);

        //Recreate variables
        connections = new Connections();
        logSettings = new LogSettings();
      }
      else
      {
        Debug.WriteLine("No force sync");

        // Without a forced sync, values are copied only where the user has none: no connections,
        // empty path, Undefined level, or zero size/count.
        if (connections.AllConnections.Count == 0)
        {
          Debug.WriteLine("Copy connections");
          CopyConnections(timestampMachine);
          connections = new Connections();
        }

        bool isChanged = false;

        if (logSettings.LogFilePath == "")
        {
          Debug.WriteLine("Copy filepath");
          CopyLogSetting(VALUE_LOGFILEPATH, timestampMachine);
          isChanged = true;
        }
        if (logSettings.LogLevel == LogLevel.Undefined)
        {
          Debug.WriteLine("Copy loglevel");
          CopyLogSetting(VALUE_LOGLEVEL, timestampMachine);
          isChanged = true;
        }
        if (logSettings.MaxLogFileSize == 0)
        {
          Debug.WriteLine("Copy logsize");
          CopyLogSetting(VALUE_LOGSIZE, timestampMachine);
          isChanged = true;
        }
        if (logSettings.NumberOfLogFiles == 0)
        {
          Debug.WriteLine("Copy noOflogs");
          CopyLogSetting(VALUE_NO_OF_LOGFILES, timestampMachine);
          isChanged = true;
        }

        if (isChanged)
        {
          logSettings = new LogSettings();
        }
      }
    }

    /// <summary>
    /// Copies all connections from the local machine registry to the current user registry
    /// Imprtant! current connections at the current user are deleted and replaced by those at the local machine
    /// A local machine without a connections key leaves the user's connections as they are
    /// </summary>
    private static void CopyConnections(string latestUpdate)
    {
      var localMachineReg = Microsoft.Win32.Registry.LocalMachine;
      var currentUserReg = Microsoft.Win32.Registry.CurrentUser;

      var localMachineConnections = localMachineReg.OpenSubKey(KEY_CONN_PATH);
      // A machine key without connections has none to copy; the user's own connections stay.
      if (localMachineConnections == null)
        return;
      // Assumes the user BriraTor key exists; the constructor creates it before any copy.
      var localBriraTorKeyUser = currentUserReg.OpenSubKey(KEY_BRIRATOR_PATH, true);

      var currentuserConnections = localBriraTorKeyUser.OpenSubKey(KEY_CONN_NAME);
      if (currentuserConnections != null)
      {
        currentuserConnections.Close();
        // Existing user connections are removed so deleted machine connections do not linger.
        localBriraTorKeyUser.DeleteSubKeyTree(KEY_CONN_NAME);
      }
      var currentuserConnBaseKey = localBriraTorKeyUser.CreateSubKey(KEY_CONN_NAME);

      //Copy all connection information
      foreach (var conn in localMachineConnections.GetSubKeyNames())
      {
        var localMachineConn = localMachineConnections.OpenSubKey(conn);
        var currentUserConn = currentuserConnBaseKey.CreateSubKey(conn);

        //Copy all values for that connection -> endpoints should be autoupdated to this value, hence always overwrite
        foreach (var value in localMachineConn.GetValueNames())
        {
          var valueObject = localMachineConn.GetValue(value);
          currentUserConn.SetValue(value, valueObject);
        }

        //Copy each endpoint information		
        foreach (var endpointKey in localMachineConn.GetSubKeyNames())
        {
          var localMachineEndPoint = localMachineConn.OpenSubKey(endpointKey);
          var currentUserEndpoint = currentUserConn.CreateSubKey(endpointKey);

          // Port must be stored as a DWORD; another type makes the cast throw.
          var portValue = (int)localMachineEndPoint.GetValue(VALUE_PORT, 0);

          currentUserEndpoint.SetValue(VALUE_PORT, portValue);

          localMachineEndPoint.Close();
          currentUserEndpoint.Close();
        }

        localMachineConn.Close();
        currentUserConn.Close();
      }

      /*AFTER ALL*/
      //Copy default connection name -> sync with machine name
      var defaultConnName = (string)localMachineConnections.GetValue(VALUE_DEFAULT_CONNECTION, "");
      currentuserConnBaseKey.SetValue(VALUE_DEFAULT_CONNECTION, defaultConnName);

      //Set timestamp
      localBriraTorKeyUser.SetValue(VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);

      localMachineConnections.Close();
      currentuserConnBaseKey.Close();

      localBriraTorKeyUser.Close();
    }

    /// <summary>
    /// Copies a specified loggsetting from the local machine registry to the current user registry
    /// Log settings are always created - if no value at local machine or empty value then defaultvalue
    /// </summary>
    private static void CopyLogSetting(String logSetting, string latestUpdate)
    {
      var localMachineReg = Microsoft.Win32.Registry.LocalMachine;
      var currentUserReg = Microsoft.Win32.Registry.CurrentUser;

      var localMachineLoggings = localMachineReg.OpenSubKey(KEY_LOG_PATH);

      // CreateSubKey also opens an existing key for writing.
      var currentUserLoggings = currentUserReg.CreateSubKey(KEY_LOG_PATH);

      //Copy specified setting that exists
      switch (logSetting)
      {
        // Missing or blank machine values fall back to the defaults, so the user always gets a
        // usable value.
        case VALUE_LOGFILEPATH:
          if (localMachineLoggings == null)
          {
            currentUserLoggings.SetValue(VALUE_LOGFILEPATH, DEFAULT_LOGFILEPATH_TEXT);
          }
          else
          {
            var logfilePathObject = (string)localMachineLoggings.GetValue(VALUE_LOGFILEPATH, DEFAULT_LOGFILEPATH_TEXT);
            if (string.IsNullOrWhiteSpace(logfilePathObject))
            {
              logfilePathObject = DEFAULT_LOGFILEPATH_TEXT;
            }
            currentUserLoggings.SetValue(VALUE_LOGFILEPATH, logfilePathObject);
          }
          break;

        case VALUE_LOGLEVEL:
          if (localMachineLoggings == null)
          {
            currentUserLoggings.SetValue(VALUE_LOGLEVEL, DEFAULT_LOG_LEVEL.ToString());
          }
          else
          {
            var logLevelObject = (string)localMachineLoggings.GetValue(VALUE_LOGLEVEL, DEFAULT_LOG_LEVEL.ToString());
            if (string.IsNullOrWhiteSpace(logLevelObject))
            {
              logLevelObject = DEFAULT_LOG_LEVEL.ToString();
            }
            currentUserLoggings.SetValue(VALUE_LOGLEVEL, logLevelObject);
          }
          break;

        case VALUE_LOGSIZE:
          if (localMachineLoggings == null)
          {
            currentUserLoggings.SetValue(VALUE_LOGSIZE, DEFAULT_LOG_SIZE);
          }
          else
          {
            // Zero counts as unset, since LogSettings reads zero as missing.
            var logSizeObject = (int)localMachineLoggings.GetValue(VALUE_LOGSIZE, DEFAULT_LOG_SIZE);
            if (logSizeObject == 0)
            {
              logSizeObject = DEFAULT_LOG_SIZE;
            }
            currentUserLoggings.SetValue(VALUE_LOGSIZE, logSizeObject);
          }
          break;

        case VALUE_NO_OF_LOGFILES:
          if (localMachineLoggings == null)
          {
            currentUserLoggings.SetValue(VALUE_NO_OF_LOGFILES, DEFAULT_NO_OF_LOG_FILES);
          }
          else
          {
            var noOflogfilesObject = (int)localMachineLoggings.GetValue(VALUE_NO_OF_LOGFILES, DEFAULT_NO_OF_LOG_FILES);
            if (noOflogfilesObject == 0)
            {
              noOflogfilesObject = DEFAULT_NO_OF_LOG_FILES;
            }
            currentUserLoggings.SetValue(VALUE_NO_OF_LOGFILES, noOflogfilesObject);
          }
          break;
        default:
          // Only the four VALUE_* names above are accepted.
          throw new ArgumentOutOfRangeException("Invalid logsetting");
      }

      if (localMachineLoggings != null)
        localMachineLoggings.Close();

      currentUserLoggings.Close();

      //Set timestamp
      var localBriraTorKeyUser = currentUserReg.OpenSubKey(KEY_BRIRATOR_PATH, true);
      localBriraTorKeyUser.SetValue(VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);
      localBriraTorKeyUser.Close();
    }


    #region Private fields
    private static Connections connections;
    private static LogSettings logSettings;
    #endregion
  }

  /// <summary>
  /// Snapshot taken at construction; registry changes afterwards are not seen.
  /// </summary>
  public class LogSettings
  {
    string logFilePath;
    LogLevel logLevel;
    int maxLogFileSize;
    int numberOfLogFiles;

    public string LogFilePath
    {
      get { return logFilePath; }
    }

    public LogLevel LogLevel
    {
      get { return logLevel; }
    }

    public int MaxLogFileSize
    {
      get { return maxLogFileSize; }
    }

    public int NumberOfLogFiles
    {
      get { return numberOfLogFiles; }
    }

    /// <summary>
    /// Generates a log settings object containing all the registry settings at that point
    /// </summary>
    public LogSettings()
    {
      // These defaults are the "unset" markers the sync logic tests for.
      logFilePath = "";
      logLevel = LogLevel.Undefined;
      maxLogFileSize = 0;
      numberOfLogFiles = 0;

      var logRegistry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_LOG_PATH);
      if (logRegistry == null)
        return;

      // The stored path may hold %APPDATA%, expanded here; the registry keeps the unexpanded text.
      logFilePath = Environment.ExpandEnvironmentVariables((string)logRegistry.GetValue(CGRegistry.VALUE_LOGFILEPATH, ""));

      var loglevelstring = (string)logRegistry.GetValue(CGRegistry.VALUE_LOGLEVEL, LogLevel.Undefined.ToString());
      if (string.IsNullOrWhiteSpace(loglevelstring))
      {
        logLevel = LogLevel.Undefined;
      }
      else
      {
        // Enum.Parse throws on a name not in LogLevel.
        logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), loglevelstring);
      }

      maxLogFileSize = (int)logRegistry.GetValue(CGRegistry.VALUE_LOGSIZE, 0);
      numberOfLogFiles = (int)logRegistry.GetValue(CGRegistry.VALUE_NO_OF_LOGFILES, 0);
    }
  }

  /// <summary>
  /// Snapshot of the user's connections.
  /// </summary>
  public class Connections
  {
    private Connection defaultConnection;
    public Connection DefaultConnection
    {
      get
      {
        return defaultConnection;
      }
      set
      {
        lock (criticalSection)
        {
          UpdateDefaultConnection(value);
        }
      }
    }

    private List<Connection> allConnections;
    public List<Connection> AllConnections
    {
      get { return allConnections; }
    }

    private object criticalSection = new object();

    /// <summary>
    /// Generates a connectoins object containing all the registry settings for the connections at that point
    /// </summary>
    public Connections()
    {
      var connectionsReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH);
      allConnections = new List<Connection>();

      if (connectionsReg == null)
        return;


      foreach (var connName in connectionsReg.GetSubKeyNames())
      {
        var connReg = connectionsReg.OpenSubKey(connName);
        allConnections.Add(new Connection(connReg, connName));
        connReg.Close();
      }

      var defaultConnectionName = (string)connectionsReg.GetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, "");
      defaultConnection = null;
      foreach (var conn in allConnections)
      {
        if (defaultConnectionName == conn.Name)
        {
          defaultConnection = conn;
          break;
        }
      }

      // With one connection and no matching default name, that connection becomes the default.
      if (defaultConnection == null && allConnections.Count == 1)
        defaultConnection = allConnections[0];

      connectionsReg.Close();
    }

    private void UpdateDefaultConnection(Connection newDefaultConnection)
    {
      var connectionsReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH, true);

      // Writes through to the registry before updating the cached default.
      connectionsReg.SetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, newDefaultConnection.Name);

      connectionsReg.Close();
      defaultConnection = newDefaultConnection;
    }
  }

  public class Connection
  {
    private string name;
    public string Name
    {
      get { return name; }
    }

    bool autoUpdateEndpoints;
    public bool AutoUpdateEndpoints
    {
      get { return autoUpdateEndpoints; }
    }


    private ConnectionPointList connectionPoints;
    private object criticalSection = new object();
    public ConnectionPointList ConnectionPoints
    {
      get
      {
        lock (criticalSection)
        {
          // Returns a copy so callers can consume it with Next without changing the stored list.
          var ret = new ConnectionPointList();
          foreach (var cp in connectionPoints)
          {
            ret.Add(cp.Adress, cp.Port);
          }
          return ret;
        }
      }
      set
      {
        lock (criticalSection)
        {
          UpdateConnectionPoints(value);
        }
      }

    }

    


    private void UpdateConnectionPoints(ConnectionPointList newConnectionPoints)
    {
      // When auto-update is off the new list is not saved and not cached.
      if (autoUpdateEndpoints == false)
      {
        LogHandler.LogDebug(this, "UpdateConnectionPoints", "AutoUpdateEndPoints = false, list of connection points not saved");
        return;
      }

      RegistryKey connectionReg = null;
      try
      {
        connectionReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH + this.Name, true);

        // The old endpoint subkeys are removed first so dropped addresses don't remain.
        foreach (var cp in connectionPoints)
        {
          connectionReg.DeleteSubKeyTree(cp.Adress, false);
        }
        foreach (var cp in newConnectionPoints)
        {
          var newCP = connectionReg.CreateSubKey(cp.Adress);
          newCP.SetValue(CGRegistry.VALUE_PORT, cp.Port);
          newCP.Close();
        }
        connectionReg.Close();

        connectionPoints = newConnectionPoints;
      }
      catch (Exception ex)
      {
        LogHandler.LogError(this, "UpdateConnectionPoints", "List of connection points not saved", ex.Message);
        if (connectionReg != null)
          connectionReg.Close();
      }

    }

    /// <summary>
    /// Returns a connection object containing all the registry settings for that connection at that point
    /// </summary>
    public Connection(Microsoft.Win32.RegistryKey connectionRoot, string keyName)
    {
      name = keyName;
      // Missing value defaults to 1; only exactly 1 enables auto-update.
      var autoupdate = (int)connectionRoot.GetValue(CGRegistry.VALUE_UPDATE_CONNECTION_ENDPOINTS, 1);
      autoUpdateEndpoints = autoupdate == 1 ? true : false;
      connectionPoints = new ConnectionPointList();

      foreach (var confKey in connectionRoot.GetSubKeyNames())
      {
        var cpReg = connectionRoot.OpenSubKey(confKey);
        // Endpoint subkey names are addresses; a missing port reads as 0.
        var port = (int)cpReg.GetValue(CGRegistry.VALUE_PORT, 0);
        connectionPoints.Add(confKey, port);
        cpReg.Close();
      }
    }

  }

  public class ConnectionPointList : List<ConnectionPointList.ConnectionPoint>
  {
    public class ConnectionPoint
    {
      public ConnectionPoint(string address, int port)
      {
        Adress = address;
        Port = port;
      }
      public string Adress { get; set; }
      public int Port { get; set; }
    }

    private Random random;

    public ConnectionPointList()
    {
      random = new Random();
    }

    /// <summary>
    /// Draws a random entry and removes it, so repeated calls try each point once; throws when
    /// empty.
    /// </summary>
    public ConnectionPoint Next()
    {
      if (this.Count == 0) throw new ArgumentOutOfRangeException("ConnectionPointList");

      var i = random.Next(0, Count);
      var tmp = this[i];
      this.RemoveAt(i);
      return tmp;
    }
    public void Add(string address, int port)
    {
      this.Add(new ConnectionPoint(address, port));
    }

    /// <summary>
    /// Tests if two lists contain the same values in the same number. The order of the values is not considered relevant.
    /// </summary>
    public static bool ComparesEqual(ConnectionPointList l1, ConnectionPointList l2)
    {
      if (l1.Count() != l2.Count())
        return false;

      foreach (var cp1 in l1)
      {
        if (l2.Find((cp) => cp.Adress == cp1.Adress && cp.Port == cp1.Port) == null)
          return false;
      }

      foreach (var cp2 in l2)
      {
        if (l1.Find((cp) => cp.Adress == cp2.Adress && cp.Port == cp2.Port) == null)
          return false;
      }

      return true;
    }
  }
}
