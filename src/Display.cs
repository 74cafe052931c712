/*
 * Drives animation from one shared Windows Forms timer, ticking every 10 ms by default, that runs
 * only while animation is enabled and at least one active picture is counted. Each tick raises
 * Updating, then calls AnimationUpdate on every queued Picture and empties the queue, so a picture
 * must re-add itself to be updated on the next tick.
 */
namespace TorraNor.Drawing
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Windows.Forms;

  /// <include file='doc\Display.uex' path='docs/doc[@for="Display"]/*' />
  public sealed class Display
  {
    static int activeCount = 0;
    static ArrayList updateList = new ArrayList();
    static Timer timer = new Timer();
    static bool timerEnabled;
    
    /// <summary>
    /// Animation starts enabled, but the timer stays stopped until the active count rises above
    /// zero.
    /// </summary>
    static Display()
    {
      timer.Interval = 10;
      timer.Tick += new EventHandler( Update );
      timerEnabled = true;
    }

    /// <include file='doc\Display.uex' path='docs/doc[@for="Display.AnimationInterval"]/*' />
    public static int AnimationInterval
    {
      get
      {
        return timer.Interval;
      }
      set
      {
        timer.Interval = value;
      }
    }

    /// <include file='doc\Display.uex' path='docs/doc[@for="Display.StartAnimation"]/*' />
    public static void StartAnimation()
    {
      timerEnabled = true;
      UpdateTimer();
    }

    /// <include file='doc\Display.uex' path='docs/doc[@for="Display.StopAnimation"]/*' />
    public static void StopAnimation()
    {
      timerEnabled = false;
      UpdateTimer();
    }

    /// <summary>
    /// Increments and decrements must be paired; every change re-evaluates whether the timer should
    /// run.
    /// </summary>
    internal static void IncrementActivePictureCount()
    {
      activeCount++;
      UpdateTimer();
    }

    internal static void DecrementActivePictureCount()
    {
      activeCount--;
      UpdateTimer();
    }

    private static void UpdateTimer()
    {
      if ( timerEnabled && activeCount > 0 )
      {
        timer.Start();
      }
      else
      {
        timer.Stop();
      }
    }

    internal static void UpdateListAdd( Picture p )
    {
      Check.ArgumentNotNull( p, "p", "Cannot add null to update list." );
      updateList.Add( p );
    }

    internal static void UpdateListRemove( Picture p )
    {
      // Removing a picture that is not queued does nothing.
      updateList.Remove( p );
    }

    /// <include file='doc\Display.uex' path='docs/doc[@for="Display.Updating"]/*' />
    public static event EventHandler Updating;
    private static void Update( Object sender, EventArgs e )
    {
      if ( Updating != null )
      {
        // Subscribers receive null as the sender.
        Updating( null, e );
      }
      // Count is read on every pass, so pictures added during this tick are also updated before
      // the Clear below.
      for ( int i = 0; i < updateList.Count; i++ )
      {
        Picture picture = (Picture)updateList[i];
        picture.AnimationUpdate();
      }

      updateList.Clear();
    }

    private Display()
    {
    }
  }
}
