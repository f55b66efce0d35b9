// Stand-in for AForge.Video / AForge.Video.DirectShow (the webcam), which NuGet does not serve
// here. A webcam is a device: this stand-in finds no camera, so the windows take their no-camera
// path. Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString) { MonikerString = monikerString; }

        public string MonikerString { get; }
    }

    /// <summary>
    /// The devices of a category; this machine has no capture device, so it is always empty.
    /// </summary>
    public class FilterInfoCollection
    {
        private readonly List<FilterInfo> _dispositivos = new List<FilterInfo>();

        public FilterInfoCollection(Guid category) { }

        public int Count => _dispositivos.Count;

        public FilterInfo this[int index] => _dispositivos[index];
    }

    /// <summary>
    /// A capture device by moniker. With no camera behind it, Start delivers no frames.
    /// </summary>
    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker) { Source = deviceMoniker; }

        public string Source { get; }

        public bool IsRunning { get; private set; }

#pragma warning disable CS0067 // no camera, so no frame is ever raised
        public event NewFrameEventHandler NewFrame;
#pragma warning restore CS0067

        public void Start() { IsRunning = false; }

        public void SignalToStop() { IsRunning = false; }

        public void WaitForStop() { IsRunning = false; }
    }
}
