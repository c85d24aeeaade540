// Stand-ins for the network server for clients (Roundabout), its licence extension and the update
// server. They log what they are asked to do; the licence extension holds no licence.
using System;
using System.Collections.Generic;
using Logger;

namespace Roundabout
{
    public class ExtensionInterface
    {
        public readonly string Name;

        internal ExtensionInterface(string name)
        {
            Name = name;
        }
    }

    public class ConnectivityServer
    {
        private readonly List<ExtensionInterface> extensions = new List<ExtensionInterface>();

        public ExtensionInterface GetExtensionInterface(string name)
        {
            ExtensionInterface e = new ExtensionInterface(name);
            extensions.Add(e);
            return e;
        }

        public void Start()
        {
            LoggerClient.Log.LogInformation("ConnectivityServer", "Started with " + extensions.Count + " extensions: " +
                string.Join(", ", extensions.ConvertAll(e => e.Name)));
        }

        public void Stop()
        {
            LoggerClient.Log.LogInformation("ConnectivityServer", "Stopped");
        }
    }
}

namespace Pridelio.Licensing
{
    public class ServerExtension : IDisposable
    {
        private readonly List<string> licenses = new List<string>();
        private readonly Roundabout.ExtensionInterface extension;

        public ServerExtension(Roundabout.ExtensionInterface extension)
        {
            this.extension = extension;
            UpdateLicenses();
        }

        public void UpdateLicenses()
        {
            licenses.Clear();
            LoggerClient.Log.LogInformation(extension.Name, "Licenses reloaded: " + licenses.Count + " found");
        }

        public void Dispose()
        {
            LoggerClient.Log.LogInformation(extension.Name, "Disposed");
        }
    }
}

namespace Update
{
    public class UpdateServer : IDisposable
    {
        private readonly Roundabout.ExtensionInterface extension;

        public UpdateServer(Roundabout.ExtensionInterface extension)
        {
            this.extension = extension;
            LoggerClient.Log.LogInformation(extension.Name, "Update server created");
        }

        public void Dispose()
        {
            LoggerClient.Log.LogInformation(extension.Name, "Disposed");
        }
    }
}
