// Stand-in for the state manager client library (STM). It connects over TCP to the host it is
// given, at the port in the STM_PORT environment variable (default 7788), and applies each line
// the server sends as one state change:
//   SetState|RemoveState <classroom> <user> <ip> <property> [<value>]
// where a value @name is that user's item. A RemoveState without a value hands on the value being
// removed (that user's stored value of the property). SetState calls are written back as one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CMCCommon;
using Logger;
using STM.Enums;
using STM.Objects;

namespace STM.Enums
{
    public enum UserType { UTAdministrator }

    public enum StateOperation { SetState, RemoveState }
}

namespace STM.Objects
{
    public interface IItem { }

    public interface IClassRoom : IItem { }

    public interface IUser : IItem
    {
        UserInfo Info { get; }
    }

    public class UserInfo
    {
        /// <summary>
        /// Empty for a user known only from another user's item.
        /// </summary>
        public string IP = "";
    }

    public interface IStateList
    {
        object Value { get; }
    }

    public interface IStateListInterface
    {
        object GetProperty(string name);
    }

    public interface IStateListOwner
    {
        IStateListInterface StateListInterface { get; }
    }

    public interface IPropertyBag { }

    public class PropertyBag : IPropertyBag
    {
        internal readonly List<KeyValuePair<string, object>> Properties = new List<KeyValuePair<string, object>>();
        public bool VisibleToAll;
        public bool CreateParent;
        public bool WeakState;

        public void SetProperty(string name, object value)
        {
            Properties.Add(new KeyValuePair<string, object>(name, value));
        }
    }

    public static class Types
    {
        public static bool IsUser(IItem item)
        {
            return item is IUser;
        }
    }

    public static class Names
    {
        public const string _Audio = "Audio";
        public const string _Webcam = "Webcam";
    }
}

namespace STM
{
    public class Events
    {
        public delegate void STMDisconnected();

        public delegate void PropertyHandler(IClassRoom classroom, IUser user, string property,
            IStateList states, StateOperation operation);

        public event STMDisconnected eventDisconnected;

        private readonly List<KeyValuePair<string[], PropertyHandler>> hooks = new List<KeyValuePair<string[], PropertyHandler>>();

        /// <summary>
        /// The handler is called for every property matching the pattern; * stands for one path
        /// segment.
        /// </summary>
        public void HookProperty(string pattern, PropertyHandler handler)
        {
            lock (hooks)
            {
                hooks.Add(new KeyValuePair<string[], PropertyHandler>(pattern.Split('/'), handler));
            }
        }

        internal void RaiseProperty(IClassRoom classroom, IUser user, string property, IStateList states,
            StateOperation operation)
        {
            string[] path = property.Split('/');
            List<KeyValuePair<string[], PropertyHandler>> matching;
            lock (hooks)
            {
                matching = hooks.FindAll(h => Matches(h.Key, path));
            }
            foreach (KeyValuePair<string[], PropertyHandler> h in matching)
            {
                h.Value(classroom, user, property, states, operation);
            }
        }

        internal void RaiseDisconnected()
        {
            STMDisconnected handler = eventDisconnected;
            if (handler != null)
            {
                handler();
            }
        }

        private static bool Matches(string[] pattern, string[] path)
        {
            if (pattern.Length != path.Length)
            {
                return false;
            }
            for (int i = 0; i < path.Length; i++)
            {
                if (pattern[i] != "*" && pattern[i] != path[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public interface ICommonOperations
    {
        void SetState(IClassRoom classroom, IUser user, IPropertyBag properties);
    }

    public interface IStateManager
    {
        Events Events { get; }
        ICommonOperations CommonOperationsInterface { get; }
        void Connect(UserType type, string host, bool retry);
        void Shutdown();
    }

    public class StateManager
    {
        public IStateManager Interface { get; private set; }

        public void Initialize(CMCUtilityInfoBag infos, bool local)
        {
            Interface = new StateManagerClient();
        }
    }

    internal class Item : IItem
    {
        public readonly string Name;

        public Item(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    internal class User : Item, IUser, IStateListOwner, IStateListInterface
    {
        private readonly UserInfo info = new UserInfo();
        internal readonly Dictionary<string, object> States = new Dictionary<string, object>();

        public User(string name) : base(name) { }

        public UserInfo Info { get { return info; } }

        public IStateListInterface StateListInterface { get { return this; } }

        public object GetProperty(string name)
        {
            object value;
            return States.TryGetValue(name, out value) ? value : null;
        }
    }

    internal class ClassRoom : Item, IClassRoom
    {
        public ClassRoom(string name) : base(name) { }
    }

    internal class StateList : IStateList
    {
        public StateList(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    internal class StateManagerClient : IStateManager, ICommonOperations
    {
        private readonly Events events = new Events();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, ClassRoom> classrooms = new Dictionary<string, ClassRoom>();
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool shutdown;

        public Events Events { get { return events; } }

        public ICommonOperations CommonOperationsInterface { get { return this; } }

        public static int Port
        {
            get
            {
                string port = Environment.GetEnvironmentVariable("STM_PORT");
                return string.IsNullOrEmpty(port) ? 7788 : int.Parse(port);
            }
        }

        /// <summary>
        /// Connects in the background and retries every half second until the server answers.
        /// </summary>
        public void Connect(UserType type, string host, bool retry)
        {
            shutdown = false;
            Thread t = new Thread(() => Run(type, host));
            t.IsBackground = true;
            t.Start();
        }

        private void Run(UserType type, string host)
        {
            TcpClient c = null;
            while (c == null)
            {
                if (shutdown)
                {
                    return;
                }
                try
                {
                    c = new TcpClient(host, Port);
                }
                catch (SocketException)
                {
                    Thread.Sleep(500);
                }
            }
            StreamReader reader;
            lock (this)
            {
                if (shutdown)
                {
                    c.Close();
                    return;
                }
                client = c;
                writer = new StreamWriter(c.GetStream());
                writer.AutoFlush = true;
                writer.WriteLine("Connect " + type);
                reader = new StreamReader(c.GetStream());
            }
            LoggerClient.Log.LogInformation("STM", "Connected to " + host + ":" + Port + " as " + type);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Apply(line);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (this)
            {
                writer = null;
                c.Close();
            }
            if (!shutdown)
            {
                LoggerClient.Log.LogInformation("STM", "Disconnected from " + host);
                events.RaiseDisconnected();
            }
        }

        private void Apply(string line)
        {
            string[] p = line.Trim().Split(new char[] { ' ' }, 6);
            StateOperation operation;
            if (p.Length < 5 || !Enum.TryParse(p[0], out operation))
            {
                LoggerClient.Log.LogError("STM", "Ignored: " + line);
                return;
            }
            ClassRoom classroom;
            if (!classrooms.TryGetValue(p[1], out classroom))
            {
                classroom = new ClassRoom(p[1]);
                classrooms.Add(p[1], classroom);
            }
            User user = GetUser(p[2]);
            user.Info.IP = p[3];
            object value = (operation == StateOperation.RemoveState) ? user.GetProperty(p[4]) : null;
            if (p.Length == 6)
            {
                value = p[5].StartsWith("@") ? (object)GetUser(p[5].Substring(1)) : p[5];
            }
            if (operation == StateOperation.SetState)
            {
                user.States[p[4]] = value;
            }
            else
            {
                user.States.Remove(p[4]);
            }
            try
            {
                events.RaiseProperty(classroom, user, p[4], new StateList(value), operation);
            }
            catch (Exception e)
            {
                LoggerClient.Log.LogError("STM", "Handler failed for " + line + ": " + e.Message);
            }
        }

        private User GetUser(string name)
        {
            User user;
            if (!users.TryGetValue(name, out user))
            {
                user = new User(name);
                users.Add(name, user);
            }
            return user;
        }

        public void SetState(IClassRoom classroom, IUser user, IPropertyBag properties)
        {
            string line = "SetState " + classroom + " " + user;
            foreach (KeyValuePair<string, object> p in ((PropertyBag)properties).Properties)
            {
                line += " " + p.Key + "=" + p.Value;
            }
            LoggerClient.Log.LogInformation("STM", line);
            lock (this)
            {
                if (writer == null)
                {
                    throw new InvalidOperationException("Not connected");
                }
                writer.WriteLine(line);
            }
        }

        public void Shutdown()
        {
            shutdown = true;
            lock (this)
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
            LoggerClient.Log.LogInformation("STM", "Shut down");
        }
    }
}
