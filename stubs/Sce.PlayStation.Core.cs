// Stands in for the handheld SDK's Sce.PlayStation.Core (Environment: system parameters and the
// on-screen keyboard dialog). The keyboard is standard input: Open reads one line on a background
// thread. Graphics, Input, Audio and Imaging are only named in the game's using lines, so they
// hold nothing the game can see.
using System;
using System.Threading;

namespace Sce.PlayStation.Core.Environment
{
    public enum GamePadButtonMeaning
    {
        CircleIsEnter,
        CrossIsEnter
    }

    public static class SystemParameters
    {
        // The machine's setting: cross confirms.
        public static GamePadButtonMeaning GamePadButtonMeaning
        {
            get { return GamePadButtonMeaning.CrossIsEnter; }
        }
    }

    public enum CommonDialogState
    {
        None,
        Running,
        Finished
    }

    public enum CommonDialogResult
    {
        OK,
        Canceled
    }

    public enum TextInputMode
    {
        Alphabet
    }

    public class TextInputDialog : IDisposable
    {
        private volatile CommonDialogState state = CommonDialogState.None;
        private CommonDialogResult result;
        private string text = "";

        public TextInputMode Mode { get; set; }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public CommonDialogState State
        {
            get { return state; }
        }

        public CommonDialogResult Result
        {
            get { return result; }
        }

        // Running until a line arrives (OK with that line) or input ends (Canceled, Text kept).
        public void Open()
        {
            state = CommonDialogState.Running;
            Console.WriteLine("Enter text (" + Mode + ", was '" + text + "'):");
            Thread thread = new Thread(() =>
            {
                string line = Console.In.ReadLine();
                if (line != null)
                {
                    text = line;
                    result = CommonDialogResult.OK;
                }
                else
                {
                    result = CommonDialogResult.Canceled;
                }
                state = CommonDialogState.Finished;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
        }
    }
}

namespace Sce.PlayStation.Core.Graphics
{
    internal static class Namespace { }
}

namespace Sce.PlayStation.Core.Input
{
    internal static class Namespace { }
}

namespace Sce.PlayStation.Core.Audio
{
    internal static class Namespace { }
}

namespace Sce.PlayStation.Core.Imaging
{
    internal static class Namespace { }
}
