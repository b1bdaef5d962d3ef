using System;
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
    
    public AsyncCall(Delegate method, object[] args)
    {
      this.args   = args;
      this.method = method;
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
        call.InvokeNow();
      }
    }
  }
}
