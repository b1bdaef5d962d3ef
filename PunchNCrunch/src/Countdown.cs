/*
 * Runs a timed countdown through a shared ActionManager, optionally after a delay. Start(time)
 * queues a delay action, and when it ends it calls Start(). Start() rewinds the countdown action
 * and adds it, and the caller's update and finish handlers hang on that action.
 */
using System;
using System.Collections.Generic;
using Purple.Actions;
using Action = Purple.Actions.Action;

namespace PunchNCrunch
{
    public class Countdown
    {
        public Action countdown;
        private Action startCountdown;
        private ActionManager actionManager;

        public Countdown(float totalTime, ActionManager actionManager, SimpleActionUpdateHandler simpleUpdate, SimpleActionHandler finished)
        {
            this.actionManager = actionManager;

            countdown = new Action("countdown", totalTime);
            countdown.OnSimpleUpdate += simpleUpdate;
            countdown.SimpleFinished += finished;
        }

        public void Start(float time)
        {
            // Clearing removes every other action queued in this manager as well, not only earlier
            // countdowns.
            actionManager.Clear();

            startCountdown = new Action("startCountdown", time);
            startCountdown.SimpleFinished += new SimpleActionHandler(startCountdown_SimpleFinished);
            actionManager.Add(startCountdown);
        }

        public void Start()
        {
            countdown.Reset();
            actionManager.Add(countdown);
        }

        public void Finish()
        {
            if (countdown.IsRunning)
            {
                countdown.Finish();
            }
            // Also drops a pending delay, so it can't start the countdown later.
            actionManager.Remove(startCountdown);
        }

        private void startCountdown_SimpleFinished()
        {
            Start();
        }
    }
}
