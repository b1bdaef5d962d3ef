using System;
using System.Reflection;
using System.Threading;

namespace ICApplication
{
  /// <summary>
  /// Runs a delegate with fixed arguments, either at once or on a thread-pool thread.
  /// </summary>
  public class AsyncCall
  {
    private Delegate method;
    private object[] args;
    private Exception error = null;
    
    public AsyncCall(Delegate method, object[] args)
    {
      this.args   = args;
      this.method = method;
    }

    /// <summary>
    /// What the method threw when called on the pool thread, or null.
    /// </summary>
    public Exception Error
    {
      get { return error; }
    }

    public void InvokeNow()
    {
      method.DynamicInvoke(args);
    }

    public void InvokeLater()
    {
      // The call object itself is the pool state, and ThreadProc is called on it from the pool
      // thread.
      ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), this);
    }

    void ThreadProc(object o)
    {
      AsyncCall call = o as AsyncCall;
      if (call != null) {
        // Kept for the caller to poll: an exception left to the pool thread ends the process.
        try {
          call.InvokeNow();
        } catch (TargetInvocationException e) {
          call.error = e.InnerException;
        }
      }
    }
  }
}
