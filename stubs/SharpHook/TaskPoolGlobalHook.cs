// Stand-in for SharpHook's global keyboard hook. This host gives no access to the system's
// keyboard, so no key event is ever seen: the events fire only when OnKeyPressed/OnKeyReleased
// are called. RunAsync completes when the hook is disposed, as the real hook's run does.
using SharpHook.Data;

namespace SharpHook
{
    public class KeyboardHookEventArgs : EventArgs
    {
        public KeyboardHookEventArgs(KeyboardEventData data) => Data = data;
        public KeyboardEventData Data { get; }
    }

    public class TaskPoolGlobalHook : IDisposable
    {
        readonly TaskCompletionSource _stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public event EventHandler<KeyboardHookEventArgs> KeyPressed;
        public event EventHandler<KeyboardHookEventArgs> KeyReleased;

        public bool IsRunning { get; private set; }
        public bool IsDisposed { get; private set; }

        public Task RunAsync()
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            if (IsRunning)
                throw new InvalidOperationException("The global hook is already running");
            IsRunning = true;
            return _stopped.Task;
        }

        protected virtual void OnKeyPressed(KeyboardHookEventArgs e) => KeyPressed?.Invoke(this, e);
        protected virtual void OnKeyReleased(KeyboardHookEventArgs e) => KeyReleased?.Invoke(this, e);

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            IsRunning = false;
            _stopped.TrySetResult();
        }
    }
}

namespace SharpHook.Data
{
    public enum KeyCode : ushort { VcUndefined = 0, VcLeftControl = 0x001D, VcRightControl = 0x0E1D }

    public struct KeyboardEventData
    {
        public KeyCode KeyCode;
    }
}

// Imported by callers without using a type of them.
namespace SharpHook.Native { internal static class NamespaceAnchor { } }
namespace SharpHook.Reacting { internal static class NamespaceAnchor { } }
