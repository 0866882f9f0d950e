// Stand-in for the MagTek IPAD PIN pad and its IPADLib library: the pad is the file named by IPAD_DEVICE (see README.md).
using System;
using System.IO;
using System.Threading;

namespace IPADLib
{
    public class DeviceManager
    {
        // the pad's path while its file exists
        public string FindIPAD()
        {
            string path = Environment.GetEnvironmentVariable("IPAD_DEVICE");
            return File.Exists(path) ? path : null;
        }
    }

    // watches the pad's file: deleting it unplugs the pad, writing it again plugs it in
    public class DeviceMonitor : IDisposable
    {
        public event DeviceAttachedEventHandler DeviceAttachedEvent;
        public event DeviceRemovedEventHandler DeviceRemovedEvent;
        private volatile bool disposed;

        public void RegisterForEvents(IntPtr handle)
        {
            string path = Environment.GetEnvironmentVariable("IPAD_DEVICE");
            bool attached = File.Exists(path);
            Thread watcher = new Thread(delegate ()
            {
                for (Thread.Sleep(500); !disposed; Thread.Sleep(500))
                {
                    if (File.Exists(path) == attached)
                        continue;
                    attached = !attached;
                    DeviceMonitorEventArgs e = new DeviceMonitorEventArgs { device = path };
                    try
                    {
                        if (attached)
                            DeviceAttachedEvent?.Invoke(this, e);
                        else
                            DeviceRemovedEvent?.Invoke(this, e);
                    }
                    catch (InvalidOperationException)
                    {
                        return;     // the window that took the events is gone
                    }
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
