/*
 * Drives the computer boxer from per-frame updates by issuing state-machine commands chosen from
 * its own and the player's current states. Reset must run first: it caches the enemy's attack and
 * special states, subscribes to the enemy's return-to-idle event and primes the timers. Each time
 * the enemy returns to idle, the next attack, its start time and whether to evade are re-rolled
 * from difficulty, health gap and History. Knockdown sets two stand-up deadlines that Update then
 * follows through the count and recover steps.
 */
using System;

using Purple;
using Purple.AI;
using Purple.Graphics;
using Purple.Graphics.Geometry;
using Purple.Math;
using Purple.AI.FSM;

using PunchNCrunch.Server;

namespace PunchNCrunch
{
    public class SimpleAI: AI
    {
        /// <summary>
        /// Seconds accumulated by Update; every deadline below is compared against it.
        /// </summary>
        float time;
        /// <summary>
        /// Time at which an idle enemy starts nextAction; PositiveInfinity once issued, until
        /// ReturnToIdle schedules again.
        /// </summary>
        float nextActionTime;
        string nextAction;
        bool blockNext;

        /// <summary>
        /// Knockdown deadlines: after standUp1 the enemy may begin standing, and once standUp2
        /// passes it fires recovery; Reset sets both to MaxValue.
        /// </summary>
        float standUp1;
        float standUp2;
        /// <summary>
        /// Player's attack state from the previous Update, so the hit branch reacts only on the
        /// frame a player attack begins.
        /// </summary>
        bool wasPlayerAttack = false;

        AttackState[] attacks;
        AttackState[] specials;
        /// <summary>
        /// Specials used so far, compared against maxSpecialMoves before any special is chosen.
        /// </summary>
        int specialMoves;
        int maxSpecialMoves;

        public SimpleAI()
        {
        }

        public override void Reset()
        {
            maxSpecialMoves = GameData.MaxEnemySpecialMoves();
            specialMoves = 0;

            attacks = Filter("Attack");
            specials = Filter("Attack.Special");

            enemy.ReturnToIdle += enemy_ReturnToIdle;

            time = 0;
            nextActionTime = CalcNextActionTime();
            nextAction = CalcNextAction();
            // The roll is overridden at once, so the enemy does not evade before its first return
            // to idle.
            blockNext = CalcBlockNext();
            blockNext = false;
            standUp1 = float.MaxValue;
            standUp2 = float.MaxValue;
        }

        /// <summary>
        /// Returns the direct children of a category as AttackState, leaving out a child named
        /// Special; e.g. five children including Special give four states. A null child list yields
        /// an empty array.
        /// </summary>
        private AttackState[] Filter(string category)
        {
            States attackStates = enemy.StateMachine[category].Children;
            if (attackStates == null)
                return new AttackState[0];
            int count = attackStates.Count;
            if (attackStates["Special"] != null)
                count--;
            AttackState[] states = new AttackState[count];
            int j = 0;
            for (int i = 0; i < attackStates.Count; i++)
            {
                if (attackStates[i].Name == "Special") continue;
                states[j++] = (AttackState)attackStates[i];
            }
            return states;
        }

        public override void Update(float deltaTime)
        {
            time += deltaTime;
            if (GameData.EnableAI)
            {
                // Branches are tried in order and at most one runs per frame. A mid defend or
                // dodge is ended once the player stops attacking, by renaming its Middle state to
                // End.
                if ((enemy.StateMachine.IsA("Defend.Middle") || enemy.StateMachine.IsA("Dodge.Middle")) && !player.StateMachine.IsA("Attack"))
                {
                    Logic.Instance.DoCommand(new Command(enemy.StateMachine.Current.FullName.Replace("Middle", "End"), 1));
                }
                else if ((enemy.StateMachine.IsA("Idle") && player.StateMachine.IsA("Attack") && blockNext))
                {
                    SwitchBlockDodge();
                }
                else if (enemy.StateMachine.IsA("Hit") && player.StateMachine.IsA("Attack") && !wasPlayerAttack)
                {
                    int h = History.DumbAttack();
                    // At History value 2 there is a 30% chance of answering with a random special
                    // move instead of evading, while the enemy has specials left under its cap.
                    if (h == 2 && specials.Length != 0 && specialMoves < maxSpecialMoves && GameData.Random.NextDouble() <= 0.3f)
                    {
                        enemy.DoCommand("Idle");
                        int j = GameData.Random.Next(specials.Length);
                        enemy.DoCommand(specials[j].FullName);
                        specialMoves++;
                    }
                    else if (h != 0)
                    {
                        enemy.DoCommand("Idle");
                        SwitchBlockDodge();
                    }
                }
                else if (enemy.StateMachine.IsA("Idle") && time > nextActionTime)
                {
                    // A planned special plays a warning sound and counts toward the cap before the
                    // command is issued.
                    if (nextAction.IndexOf("Attack.Special") != -1)
                    {
                        Sounds.Get("Attention").Play();
                        History.ClearSpecialMove();
                        specialMoves++;
                    }
                    Logic.Instance.DoCommand(new Command(nextAction, 1));
                    // Infinity keeps this branch from reissuing until ReturnToIdle schedules the
                    // next action.
                    nextActionTime = float.PositiveInfinity;
                }
                else if (enemy.StateMachine.IsA("Knockdown") && enemy.ActionFinished() && standUp1 < time)
                {
                    // Standing up runs in stages: after standUp1 the enemy begins StandupPre,
                    // before standUp2 it falls into Counted, and after standUp2 it fires recovery.
                    Logic.Instance.DoCommand(new Command("StandupPre.Begin", 1));
                }
                else if ((enemy.StateMachine.IsA("StandupPre") || enemy.StateMachine.IsA("Counted")) &&
                         enemy.ActionFinished() && standUp2 > time && standUp1 < time)
                {
                    Logic.Instance.DoCommand(new Command("Counted", 1));
                    // Pushing standUp1 up to four seconds ahead spaces out repeated Counted
                    // commands.
                    standUp1 = time + (float)GameData.Random.NextDouble() * 4;
                }
                else if ((enemy.StateMachine.IsA("Counted") || enemy.StateMachine.IsA("StandupPre")) &&
                         enemy.ActionFinished() && standUp2 <= time)
                {
                    enemy.FireRecover();
                }
            }
            wasPlayerAttack = player.StateMachine.IsA("Attack");
        }

        /// <summary>
        /// Splits one uniform roll: above 0.55 (45%) defends, 0.4 to 0.55 (15%) dodges left, 0.25
        /// to 0.4 (15%) dodges right, otherwise (25%) dodges back.
        /// </summary>
        private void SwitchBlockDodge()
        {
            float value = (float)GameData.Random.NextDouble();
            if (value > 0.55f)
            {
                Logic.Instance.DoCommand(new Command("Defend.Begin", 1));
            }
            else if (value > 0.4f)
            {
                Logic.Instance.DoCommand(new Command("Dodge.Begin.Left", 1));
            }
            else if (value > 0.25f)
            {
                Logic.Instance.DoCommand(new Command("Dodge.Begin.Right", 1));
            }
            else
            {
                Logic.Instance.DoCommand(new Command("Dodge.Begin.Back", 1));
            }
        }

        /// <summary>
        /// Delay is 1.7 - r*(2*gap + 2.2*skill) - skill with r in [0,1) and gap the player's health
        /// lead over 100; e.g. skill 0.5, gap 0.2, r 0.5 gives 1.7 - 0.75 - 0.5 = 0.45 s. High
        /// skill or gap can make it negative, so the action is due at once.
        /// </summary>
        private float CalcNextActionTime()
        {
            float skillFactor = GameData.GetDifficultyFactor();
            float healthFactor = (player.Health - enemy.Health) / 100.0f;
            float time = 1.7f - (float)GameData.Random.NextDouble()* (healthFactor*2f + skillFactor*2.2f) - skillFactor;
            return this.time + time;
        }

        private string CalcNextAction()
        {
            if (DoSpecialMove())
            {
                int j = GameData.Random.Next(specials.Length);
                return specials[j].FullName;
            }
            else
            {
                int j = GameData.Random.Next(attacks.Length);
                return attacks[j].FullName;
            }
        }

        /// <summary>
        /// Chance is History's probability times (0.3 + 2.5*skill); e.g. 0.2 with skill 0.2 gives
        /// 0.2*0.8 = 0.16.
        /// </summary>
        private bool DoSpecialMove()
        {
            if (specialMoves >= maxSpecialMoves || specials.Length == 0)
                return false;
            float skillFactor = GameData.GetDifficultyFactor();
            if (GameData.Random.NextDouble() < History.CalcSpecialMoveProbability() * (0.3f + skillFactor * 2.5))
                return true;
            return false;
        }

        /// <summary>
        /// Evades when a roll reaches 1.15 - 0.35*gap - 0.8*skill; e.g. gap 0 and skill 0.5 give
        /// threshold 0.75, a 25% chance, while any threshold of 1 or more never fires.
        /// </summary>
        private bool CalcBlockNext()
        {
            float skillFactor = GameData.GetDifficultyFactor();
            float healthFactor = (player.Health - enemy.Health) / 100.0f;
            return GameData.Random.NextDouble() >= (1.15f - healthFactor * 0.35f - 0.8f * skillFactor);
        }

        /// <summary>
        /// A new action time is set only after the last action was issued, so a pending time
        /// survives; the evade decision and the action are re-rolled on every call.
        /// </summary>
        private void enemy_ReturnToIdle(BoxState oldState)
        {
            if (nextActionTime == float.PositiveInfinity)
                nextActionTime = CalcNextActionTime();
            blockNext = CalcBlockNext();
            nextAction = CalcNextAction();
        }

        /// <summary>
        /// standUp1 = now + 2 + r1*R*H*D and standUp2 = standUp1 + 1 + r2*R*H*D, with D =
        /// 1/(skill+1) - 0.2, R = 2.5 + 2*KnockdownCount, H = 1.5 + clamp(gap/200, 0, 0.5). E.g.
        /// skill 0, KnockdownCount 0, equal health: R*H*D = 2.5*1.5*0.8 = 3, so standing starts 2
        /// to 5 s later.
        /// </summary>
        public override void Knockdown()
        {
            float skillFactor = GameData.GetDifficultyFactor();
            float difficultyFactor = (1.0f / (skillFactor * 1 + 1)) - 0.2f;
            float recoverFactor = 2.5f + enemy.KnockdownCount * 2.0f;
            float healthFactor = 1.5f + Clamp((player.Health - enemy.Health) / 200.0f, 0, 0.50f);
            standUp1 = time + 2 + (float)GameData.Random.NextDouble() * recoverFactor * healthFactor * difficultyFactor;
            standUp2 = standUp1 + 1 + (float)GameData.Random.NextDouble() * recoverFactor * healthFactor * difficultyFactor;
            Log.Spam("Recovery: recoverFactor " + recoverFactor + " - healthFactor " + healthFactor +
                     " -- standup " + (standUp1 - time) + ":" + (standUp2 - time) + ":: diff: " + skillFactor);
        }

        /// <summary>
        /// Bounds val to [min, max]; if min exceeds max, max wins.
        /// </summary>
        private float Clamp(float val, float min, float max)
        {
            if (val < min)
                val = min;
            if (val > max)
                val = max;
            return val;
        }
    }
}
