/*
 * Tracks per-fight statistics for two players and runs several fight-screen widgets. History is
 * fully static. AddCommand logs every command into a full history list, and for player 0 also into
 * a 16-entry rolling queue. Scores, percentages and a special-move probability are derived from
 * those logs and from counter arrays that other code writes directly. Reset clears the counters
 * and the full history between fights, but the rolling queue is emptied only by ClearSpecialMove.
 * RecoverElement runs a heartbeat-paced gesture minigame that reports each gesture's accuracy back
 * to History. The two LineEmitter subclasses colour or fade particles by pressure or by joint
 * speed, while MessageBox and MouseCombiner wrap GUI and mouse input.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Purple;
using Purple.AI;
using Purple.Input;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.TwoD;
using Purple.Graphics.Gui;
using Purple.Actions;
using Purple.Graphics.Geometry;
using Purple.Math;
using Purple.Serialization;
using Action = Purple.Actions.Action;

namespace PunchNCrunch
{
    /// <summary>
    /// Player-indexed statistics shared by the whole fight; every array has two slots, index 0 and
    /// index 1, and player 0 also feeds the short-term queue used by DumbAttack and
    /// CalcSpecialMoveProbability.
    /// </summary>
    public class History
    {
        //******************************************************************************************
        // STATIC FUNCTIONS
        //******************************************************************************************
        public static int GetDamage(int index)
        {
            // Without this guard the division below would be zero over zero when neither player
            // has taken damage.
            if (Damage[0] + Damage[1] == 0)
                return 0;

            // Returns the percentage share of total damage, truncated; for example Damage {30, 10}
            // gives 75 for index 0 and 25 for any other index.
            if (index == 0)
                return (int)((100f * Damage[0]) / (Damage[0] + Damage[1]));
        
            return (int)((100f * Damage[1]) / (Damage[1] + Damage[0]));
        }

        public static int GetEntertainmentValue(int index)
        {
            // Counter-punches saturate at 30; the second term reads the opponent's slot, because
            // (index + 1) % 2 swaps 0 and 1.
            float cp         = Clamp(CounterPunches[index] / 30f, 0, 1);
            float ecp        = Clamp(CounterPunches[(index + 1) % 2] / 30f, 0, 1);
            // Exhaustion and hectic counts score inversely: 0 occurrences give 1, and 10
            // exhaustions or 20 hectic events or more give 0.
            float exhausted  = Clamp((10 - ExhaustedCount[index]) / 10f, 0, 1);
            float hectic     = Clamp((20 - HecticCount[index]) / 20f, 0, 1);
            float diversity  = CalcDiversity(index);

            Log.Spam("Entertainment Value: " + "mCP:" + cp + " - eCP:" + ecp + " - Ex:" + exhausted + " - HC:" + hectic + " - Div:" + diversity);

            // The weights sum to 1, so the result lies in 0..100. Example: cp 0.5, ecp 0,
            // exhausted 1, hectic 1 and diversity 0.5 give 100 * (0.075 + 0.15 + 0.2 + 0.2) =
            // 62.5, truncated to 62.
            return (int)(100 * (cp * 0.15f + ecp * 0.1f + exhausted * 0.15f + hectic * 0.2 + diversity * 0.4f));
        }

        /// <summary>
        /// Returns a pressure level of 0, 1 or 2 from player 0's latest commands. The window is
        /// recomputed only after player 0 has issued a command since the last 0 result.
        /// </summary>
        public static int DumbAttack()
        {
            if (!newCommand)
                return 0;

            int     dcounter    = 0;
            string  lastCommand = "?";
            int     divCount    = 0;
            int     attackCount = 0; 
            // Only the last five entries of the rolling queue are examined; fewer are used while
            // the queue is still filling.
            object[] shortv = shortTerm.ToArray();
            for(int i = System.Math.Max(0, shortv.Length - 5); i < shortv.Length; ++i)
            {
                object o = shortv[i];
                if (o is string)
                {
                    // Non-event entries are counted here and weigh double in the checksum below.
                    dcounter++;
                    continue;
                }

                HistoryEvent he = (HistoryEvent)o;
                if (he.IsAttack)
                { 
                    attackCount++;
                    // This counts changes between consecutive attack commands, not distinct
                    // commands: A, B, A counts 3. The "?" seed makes the first attack always
                    // count.
                    if (he.Command != lastCommand)
                    {
                        lastCommand = he.Command;
                        divCount++;
                    }
                }
            }
            
            // Repetition raises the sum and variety lowers it. Five identical attacks give 5 - 1 =
            // 4, so level 1; five attacks alternating A and B give 5 - 5 = 0, so level 0.
            int checkSum = attackCount + dcounter * 2 - divCount;
            if (checkSum >= 6)
                return 2;
            else if (checkSum >= 3)
                return 1;

            // The flag is cleared only on the 0 path, so a non-zero result leaves it set and the
            // next call recomputes rather than returning early.
            newCommand = false;
            return 0;
        }

        /// <summary>
        /// Produces a probability-like value from player 0's last 16 events. It returns nothing
        /// until the queue is full, so the first 15 commands after a clear never trigger it.
        /// </summary>
        public static float CalcSpecialMoveProbability()
        {
            if (shortTerm.Count < shortTermMax)
                return 0;

            //-------------------------------
            // GATHER DATA
            //-------------------------------
            Hashtable h = new Hashtable();
            // Counts of non-event entries, attacks, and non-attack events (defends, dodges or
            // anything else) across the whole queue.
            int       d = 0;  // damage (count only)
            int       a = 0;  // attack_count
            int       de = 0; // dodge_def_count
            
            foreach(Object o in shortTerm)
            {
                // HANDLE DAMAGE NODES
                if (o is string)
                {
                    d++;
                    continue;
                }
                
                HistoryEvent he = (HistoryEvent)o;
                if (he.IsAttack)
                {
                    a++;
            
                    // Only the number of distinct attack commands in this table is used, as the
                    // diversity input.
                    if (h.Contains(he.Command))
                        h[he.Command] = (int)h[he.Command] + 1;
                    else
                        h[he.Command] = 1;
                }
                else
                    de++;
            }

            //-------------------------------
            // CALC PROPABILITIES
            //-------------------------------
            float pDamage   = d * 0.03f;
            // PowerFunction rewards low counts. Diversity gives 0.09 at 0 distinct attacks, 0.0225
            // at 2, and 0 at 4 or more; attacks give at most 0.0225 and dodges at most 0.04.
            float pDiversity= PowerFunction(h.Count, 0.3f, 4, 2);
            float pAttacks  = PowerFunction(a, 0.15f, 8, 2);
            float pDodges   = PowerFunction(de, 0.2f, 5, 2);
            // The random bonus grows with the numeric value of the skill mode, up to 0.015 times
            // that value plus one.
            float pRandom   = (float)GameData.Random.NextDouble() * 0.015f * ((int)GameData.SkillMode + 1);
        
            // The sum is not clamped, so many damage entries can push it past 1.
            float total     = pDamage + pDiversity + pAttacks + pDodges + pRandom;
            total *= 1f;

            //-------------------------------
            // DEBUG
            //-------------------------------
            if (total > 0.05f)
            {
                // Logged only when the chance is noticeable, to limit log volume.
                Log.Spam("--");
                Log.Spam("hc: " + d + " -div: " + h.Count + " -a: " + a + " -d: " + de);
                Log.Spam("Total: " + total + " -H: " + pDamage + " -D: " + pDiversity + " -A: " + pAttacks + " -D: " + pDodges);
            }
            return total * 1;
        }

        /// <summary>
        /// Computes ((optimal - count) / optimal * max) squared. The value is largest at count 0
        /// and reaches 0 at count &gt;= optimal. The Max call clamps negatives to 0 before Pow, so
        /// no fractional power of a negative occurs.
        /// </summary>
        private static float PowerFunction(int count, float max, float optimal, float power)
        {
            float x = (optimal - count) / optimal;
            x = System.Math.Max(x * max, 0);
            x = (float)System.Math.Pow(x, power);

            return x;
        }

        /// <summary>
        /// Scores how varied one player's moves are, in the range 0..1. Half the weight goes to the
        /// number of distinct attack, dodge and defend commands out of 12. The other half goes to
        /// how evenly attacks spread, measured against an ideal share of 1/8 each.
        /// </summary>
        private static float CalcDiversity(int index)
        {
            Hashtable h = new Hashtable();
            Hashtable c = new Hashtable();

            for(int i = 0; i < history.Count; ++i)
            {
                // Scans the whole fight history of both players, not the rolling queue, and
                // filters to the requested player.
                HistoryEvent he = history[i] as HistoryEvent;
                if (he.PlayerIndex != index)
                    continue;

                if (he.IsAttack || he.IsDodge || he.IsDefend)
                    h[he.Command] = he.Command;

                if (he.IsAttack)
                {
                    if (c.Contains(he.Command))
                        c[he.Command] = (int)c[he.Command] + 1;
                    else
                        c[he.Command] = 1;
                }
            }
           
            int sum = 0;
            foreach (DictionaryEntry de in c)
            {
                sum += (int)de.Value;
            }

            // A player who has only dodged or defended, with no attacks, scores 0 here even though
            // the distinct-command table may be non-empty.
            if (sum == 0)
                return 0;

            float d = 0;
            foreach (DictionaryEntry de in c)
            {
                // Only attack commands actually used contribute a deviation. One attack used
                // exclusively gives d = 0.875, four used equally give 4 * 0.125 = 0.5, and eight
                // used equally give 0.
                float value = (int)de.Value / (float)sum;
                float meanDif = System.Math.Abs(value - 1f/8f);
                d += meanDif;
            }
            // Converted to an evenness score: 0.875 becomes 0.275, 0.5 becomes 0.65, and 0 becomes
            // 1.15, clamped to 1.
            d = Clamp(1.15f - d, 0, 1);
            
            return Clamp((float)h.Count / 12, 0, 1) * 0.5f + d * 0.5f;
        }

        private static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            if (value > max) value = max;
            return value;
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            if (value > max) value = max;
            return value;
        }

        /// <summary>
        /// Calculates the gesture accuracy (between 0 and 100).
        /// </summary>
        /// <param name="index">The player index.</param>
        /// <returns>The gesture accuracy.</returns>
        public static int GetGestureAccuracy(int index)
        {
            if (gestureCount[index] == 0)
                return 0;

            // Maps an average accuracy of 0.75..1.0 linearly onto 0..100, clamping anything lower
            // to 0. An average of 0.9 gives 4 * (90 - 75) = 60.
            return (int)Clamp(4 * (100 * accuracySum[index] / gestureCount[index] - 75), 0, 100);
        }

        public static int GetHitEfficiency(int index)
        {
            if (hits[index] + misses[index] == 0)
                return 0;

            // Integer division truncates; 3 hits and 1 miss give 75.
            return 100 * hits[index] / (hits[index] + misses[index]);
        }

        /// <summary>
        /// Reports how often the opponent missed, for example 2 opponent hits and 6 misses give 75.
        /// It returns 0 unless both this player and the opponent have recorded at least one hit or
        /// miss.
        /// </summary>
        public static int GetParryEfficiency(int index)
        {
            if (hits[index] + misses[index] == 0)
                return 0;

            index = (index + 1) % 2;
            if (hits[index] + misses[index] == 0)
                return 0;

            return 100 * misses[index] / (hits[index] + misses[index]);
        }

        /// <summary>
        /// Records the accuracy (0 to 1) of one gesture of the player at index.
        /// </summary>
        public static void SetAccuracy(int index, float accuracy)
        {
            // Accumulated so GetGestureAccuracy can average over every gesture since the last
            // Reset.
            accuracySum[index] += accuracy;
            gestureCount[index]++;
        }

        public static void AddHectic(int index)
        {
            HecticCount[index]++;
        }

        /// <summary>
        /// Classifies a command by substring, so one name can match several of the three flags.
        /// Only player 0 commands set newCommand and enter the rolling queue; both players go to
        /// the full history.
        /// </summary>
        public static void AddCommand(int index, string command)
        {
            if (index == 0)
                newCommand = true;

            bool isAttack = command.IndexOf("Attack.") != -1;
            bool isDefend = command.IndexOf("Defend.") != -1;
            bool isDodge  = command.IndexOf("Dodge.") != -1;
            HistoryEvent he = new HistoryEvent(index, command, isAttack, isDefend, isDodge);

            history.Add(he);

            if (index == 0)
                Enqueue(he);
        }

        /// <summary>
        /// Keeps the queue at shortTermMax entries by dropping the oldest before adding.
        /// </summary>
        private static void Enqueue(object he)
        {
            if (shortTerm.Count >= shortTermMax)
                shortTerm.Dequeue();

            shortTerm.Enqueue(he);
        }

        public static void ClearSpecialMove()
        {
            shortTerm.Clear();
        }

        /// <summary>
        /// Leaves the rolling queue and newCommand untouched; ClearSpecialMove empties the queue
        /// separately.
        /// </summary>
        public static void Reset()
        {
            CounterPunches[0] = CounterPunches[1]   = 0;
            Damage[0]         = Damage[1]           = 0;
            accuracySum[0]    = accuracySum[1]      = 0;
            gestureCount[0]   = gestureCount[1]     = 0;
            misses[0]         = misses[1]           = 0;
            hits[0]           = hits[1]             = 0;
            ExhaustedCount[0] = ExhaustedCount[1]   = 0;
            HecticCount[0]    = HecticCount[1]      = 0;

            history.Clear();
        }

        //******************************************************************************************
        // STATIC FIELDS
        //******************************************************************************************
        static private Queue shortTerm    = new Queue();
        /// <summary>
        /// Window size; CalcSpecialMoveProbability stays at 0 until this many entries are queued.
        /// </summary>
        static private int   shortTermMax = 16;

        /// <summary>
        /// Every HistoryEvent from both players since the last Reset; CalcDiversity scans it in
        /// full.
        /// </summary>
        static private ArrayList history = new ArrayList();

        static private float[]  accuracySum         = new float[2];
        static private int[]    gestureCount        = new int[2];
        static private int[]    misses              = new int[2];
        static private int[]    hits                = new int[2];
        
        /// <summary>
        /// Public per-player counters written by other code and read by the scoring methods here;
        /// slot 0 and slot 1 are the two players.
        /// </summary>
        static public float[] Damage         = new float[2];
        static public int[]   CounterPunches = new int[2];
        static public int[]   ExhaustedCount = new int[2];
        static public int[]   HecticCount    = new int[2];

        /// <summary>
        /// Starts true so the first DumbAttack call evaluates the queue.
        /// </summary>
        static private bool newCommand = true;
    }

    /// <summary>
    /// Emits particles along the path a skeleton joint travelled during the last frame, fading them
    /// by how fast it moved.
    /// </summary>
    public class JointEmitter : Purple.Graphics.Particles.LineEmitter
    {
        public JointEmitter(Model model, int jointIndex, Purple.Graphics.Particles.IParticle defaultParticle) : base(defaultParticle)
        {
            this.model      = model;
            this.jointIndex = jointIndex;
            ParticleCount   = GameData.LineEmitterCount;
        }

        /// <summary>
        /// Update the particle system.
        /// </summary>
        /// <param name="particleSystem">The particle system.</param>
        /// <param name="deltaTime">The time since the last frame.</param>
        public override void Update(Purple.Graphics.Particles.IParticleSystem particleSystem, float deltaTime)
        {
            // The joint's animated translation is taken into world space with the device's current
            // world matrix, so this must run while that matrix belongs to the model.
            Matrix4 world        = Purple.Graphics.Device.Instance.Transformations.World;
            Matrix4 gloveRelMatt = model.Skeleton.Animated[jointIndex];

            // The previous frame's end becomes this frame's start, so the emitted line spans the
            // joint's movement between frames.
            Start = End;
            End   = gloveRelMatt.TranslationVector * world;

            // On the first update Start is still zero; copying End avoids a line from the origin
            // and a false speed spike.
            if (Start == Vector3.Zero)
                Start = End;
                    
            // Distance moved divided by frame time; CreateParticle reads it for alpha.
            speed = (End - Start).Length() / deltaTime;
            base.Update (particleSystem, deltaTime);
        }

        /// <summary>
        /// Create a new particle.
        /// <remarks>This is only called when Active is set to true.</remarks>
        /// </summary>
        /// <returns>A new particle.</returns>
        protected override Purple.Graphics.Particles.IParticle CreateParticle(float frameTime)
        {
            Purple.Graphics.Particles.IParticle p = base.CreateParticle (frameTime);
            (p as Purple.Graphics.Particles.IParticleColor).Alpha = Purple.Math.Basic.Clamp((speed - 10) / 25, 0, 1);
            
            return p;
        }

        private Model model;
        private int jointIndex;
        private float speed;
    }

    /// <summary>
    /// A GUI group whose buttons and text are looked up by child name and which fades in and out
    /// through an ActionManager.
    /// </summary>
    public class MessageBox : GuiGroup
    {
        #region Properties
        public IButton Ok
        {
            get
            {
                // Looked up lazily by the name "Ok" and cached after the first access.
                if (ok == null)
                    ok = (IButton)Children["Ok"];

                return ok;
            }
        }

        public IButton Cancel
        {
            get
            {
                if (cancel == null)
                    cancel = (IButton)Children["Cancel"];

                return cancel;
            }
        }

        public IGuiText Text
        {
            get
            {
                if (text == null)
                    text = (IGuiText)Children["Text"];

                return text;
            }
        }
        #endregion

        public MessageBox(Vector2 size) : base(size)
        {
        }

        /// <summary>
        /// Becomes visible and enabled immediately, then ramps Alpha from 0 to 1 over an action of
        /// length 1 that the caller's manager must keep updating.
        /// </summary>
        public void Show(ActionManager actionManager)
        {
            Visible = true;
            Enabled = true;

            Action action = new Action("fadeIn", 1);
            action.OnSimpleUpdate += new SimpleActionUpdateHandler(fadeIn_OnSimpleUpdate);
            actionManager.Add(action);
        }

        /// <summary>
        /// Disabled at once so it takes no input during the fade; Visible is cleared only when the
        /// fade-out action finishes.
        /// </summary>
        public void Hide(ActionManager actionManager)
        {
            Enabled = false;

            Action action = new Action("fadeOut", 1);
            action.OnSimpleUpdate += new SimpleActionUpdateHandler(fadeOut_OnSimpleUpdate);
            action.SimpleFinished += new SimpleActionHandler(fadeOut_SimpleFinished);
            actionManager.Add(action);
        }

        #region Events
        private void fadeIn_OnSimpleUpdate(float t)
        {
            Alpha = t;
        }

        private void fadeOut_OnSimpleUpdate(float t)
        {
            Alpha = 1 - t;
        }

        private void fadeOut_SimpleFinished()
        {
            Visible = false;
        }
        #endregion

        private IButton ok;
        private IButton cancel;
        private IGuiText text;
    }

    /// <summary>
    /// Presents two IMouse devices as one. Settings and capabilities delegate to primary, while
    /// position and button state are kept locally.
    /// </summary>
    public class MouseCombiner : IMouse
    {
        #region IMouse Members

        public event MouseHandler OnMouse
        {
            // Handler add and remove are synchronized, so subscription changes from different
            // threads do not interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mouseHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mouseHandler -= value;
            }
        }

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                // The setter keeps the previous value so Delta can compare the two.
                lastPosition = position;
                position = value;
            }
        }

        public Control FocusControl
        {
            get
            {
                return primary.FocusControl;
            }

            set
            {
                primary.FocusControl = value;
            }
        }

        public Vector3 Delta
        {
            get
            {
                // Previous minus current: moving from x = 10 to x = 12 yields -2.
                return lastPosition - position;
            }
        }

        public int ButtonNum
        {
            get
            {
                // Always 8, the size of the local button array.
                return buttons.Length;
            }
        }

        public bool Clamp
        {
            get
            {
                return primary.Clamp;
            }

            set
            {
                primary.Clamp = value;
            }
        }

        public bool HideNativeCursor
        {
            get
            {
                return primary.HideNativeCursor;
            }

            set
            {
                primary.HideNativeCursor = value;
            }
        }

        public Purple.Input.Capabilities Capabilities
        {
            get
            {
                return primary.Capabilities;
            }
        }

        /// <summary>
        /// Fails without a primary device. The secondary is initialised when present, but only the
        /// primary's result is returned.
        /// </summary>
        public bool Init(Control control)
        {
            if (primary == null)
                return false;

            if (secondary != null)
                secondary.Init(control);

            return primary.Init(control);
        }

        public bool IsDown(MouseButton mouseButton)
        {
            // Reads only the state recorded by primary_OnMouse, indexed by the enum's numeric
            // value.
            return buttons[(int)mouseButton];
        }

        public bool IsUp(MouseButton mouseButton)
        {
            return !buttons[(int)mouseButton];
        }

        public void Update()
        {
            if (primary != null)
                primary.Update();

            if (secondary != null)
                secondary.Update();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            primary.Dispose();
            primary = null;

            secondary.Dispose();
            secondary = null;
        }
        #endregion

        /// <summary>
        /// Handles a mouse event. The position is stored locally and pushed into both devices, the
        /// button state is recorded, and then the event goes to this object's subscribers.
        /// </summary>
        private void primary_OnMouse(Vector3 position, MouseButton button, bool pressed)
        {
            // Forward it to both, but update state only of one.
            Position = position;
            // Both devices are forced to the same position so neither drifts from the combined
            // cursor.
            primary.Position = position;
            secondary.Position = position;

            // ExtA presses are still forwarded to subscribers but are not stored in the button
            // array.
            if (button != MouseButton.ExtA)
                buttons[(int)button] = pressed;

            if (this.mouseHandler != null)
                this.mouseHandler(position, button, pressed);
        }

        private IMouse primary;
        private IMouse secondary;

        private bool[]  buttons = new bool[8];
        private MouseHandler mouseHandler;
        private Vector3 position;
        private Vector3 lastPosition;
    }

    /// <summary>
    /// Colours and sizes new particles by a pressure value in 0..1.
    /// </summary>
    public class PressureEmitter : Purple.Graphics.Particles.LineEmitter
    {
        public float Pressure
        {
            get
            {
                return pressure;
            }
            set
            {
                // Values are clamped, so CreateParticle can rely on the 0..1 range.
                pressure = Basic.Clamp(value, 0, 1);
            }
        }

        public PressureEmitter(Purple.Graphics.Particles.IParticle defaultParticle) : base(defaultParticle)
        {
        }

        /// <summary>
        /// Create a new particle.
        /// <remarks>This is only called when Active is set to true.</remarks>
        /// </summary>
        /// <returns>A new particle.</returns>
        protected override Purple.Graphics.Particles.IParticle CreateParticle(float frameTime)
        {
            Purple.Graphics.Particles.IParticle p = base.CreateParticle (frameTime);

            // Near-zero pressure uses a distinct look: 1.5 times the default size and the white
            // value.
            if (pressure < 0.01f)
            {
                p.Size = DefaultParticle.Size * 1.5f;
                (p as Purple.Graphics.Particles.IParticleColor).Color = Purple.Graphics.Color.From(255, 255, 255, 255);
            }
            else
            {
                // Size grows linearly from 1 times the default at low pressure to 1.8 times at
                // pressure 1.
                p.Size = DefaultParticle.Size * (pressure * 0.8f + 1);

                int color;
                int green  = Purple.Graphics.Color.From(255, 0, 255, 0);
                int yellow = Purple.Graphics.Color.From(255, 255, 255, 0);
                int red    = Purple.Graphics.Color.From(255, 255, 0, 0);

                // Bands are green below 0.1, green-to-yellow to 0.45, yellow to 0.55,
                // yellow-to-red to 0.9, then red. Pressure 0.275 lies halfway through the first
                // blend.
                if (pressure < 0.1f) 
                { 
                    color = green; 
                }
                else if (pressure < 0.45f)
                { 
                    color = Blend(pressure, 0.1f, 0.45f, green, yellow);
                }
                else if (pressure < 0.55f) 
                { 
                    color = yellow; 
                }
                else if (pressure < 0.9f)  
                {
                    color = Blend(pressure, 0.55f, 0.9f, yellow, red);
                }
                else                   
                {                                      
                    color = red;
                }

                (p as Purple.Graphics.Particles.IParticleColor).Color = color;
            }

            return p;
        }

        /// <summary>
        /// Linear interpolation between two colours in Vector4 space. f is 0 at min and 1 at max,
        /// so max must exceed min.
        /// </summary>
        private int Blend(float factor, float min, float max, int fromColor, int toColor)
        {
            Vector4 fromVector = Purple.Graphics.Color.Vector4(fromColor);
            Vector4 toVector   = Purple.Graphics.Color.Vector4(toColor);

            float f = (factor - min) / (max - min);

            return Purple.Graphics.Color.From(fromVector * (1 - f) + toVector * f);
        }

        private float pressure = 1;
    }

    /// <summary>
    /// A recovery minigame. A random gesture slides in once per cycle of several heartbeats, and
    /// the player must match it. Matching it while the pulse is at or below the target lets the
    /// boxer recover.
    /// </summary>
    public class RecoverElement : GuiGroup
    {
        #region Properties
        public Boxer Boxer
        {
            get
            {
                return boxer;
            }
        }
        #endregion

        #region Events
        public event RecoverEvent GestureFailed;
        public event RecoverEvent GestureSucceeded;
        public event VoidEventHandler Finished;
        #endregion

        public RecoverElement(Vector2 size, ITexture2d tex) : base(size)
        {
            string path = "data/graphics/fightState/";

            // Loads the gesture set from the encrypted file and builds one texture per gesture, in
            // the same order, so gestureIndex selects both.
            using (Stream stream = GameData.OpenEncrypted(Engine.Instance.FileSystem, path + "recover.gestures.enc"))
            {
                Gesture[] a = (Gesture[])XmlSerializeCodec.Load(stream);

                gestures.AddRange(a);

                gestureTextures = new ITexture2d[gestures.Count];
                for(int i=0;i<gestures.Count;i++)
                {
                    // Each gesture image is a 44x44 cell at y 943, stepping 45 pixels from x = 1;
                    // gesture 2 starts at x = 91.
                    gestureTextures[i] = new SubTexture(new System.Drawing.Rectangle(1+45*i, 943, 44, 44), tex);
                }
            }
        }

        public Gestures Gestures
        {
            get
            {
                return gestures;
            }
        }

        /// <summary>
        /// Pulse is in beats per minute and oneHeartBeat in seconds per beat; 120 beats per minute
        /// corresponds to 0.5.
        /// </summary>
        public float Pulse
        {
            get
            {
                return 60 / oneHeartBeat;
            }
            set
            {
                oneHeartBeat = 60 / value;
            }
        }

        public float RecoverPulse
        {
            get
            {
                return recoverPulse;
            }
            // Changing the target also rewrites the help text, which formats the value into the
            // "RecoverHelp" string.
            set
            {
                recoverPulse = value;
                Graphics.GetText("InfoText").Text = String.Format(Purple.Tools.Texts.Instance["RecoverHelp"], recoverPulse);
                Graphics.GetText("InfoText").Update();
            }
        }

        public override void OnRender(float deltaTime)
        {
            totalTime += deltaTime;

            IGuiText text = Graphics.GetText("RecoverPulse");
            text.Text = ((int)(0.5f + Pulse)).ToString();
            text.Update(Purple.Graphics.Color.Empty);

            IImage image = Graphics.GetImage("RecoverHeart");
            // The heart icon scales by ±20% once per heartbeat.
            float factor = Trigonometry.Sin((heartBeatTime / oneHeartBeat) * Basic.PI * 2) * 0.2f + 1;
            image.Scale = new Vector2(factor, factor);

            // One-time setup on the first render, since gesture stays non-null afterwards. It
            // caches the gesture group, shows the help at most once per process in Rookie mode,
            // and sets the target pulse to 100.
            if (gesture == null)
            {
                gesture = (GuiGroup)Graphics.Get("RecoverGesture");

                bool showHelp = !helpShown && GameData.SkillMode == SkillMode.Rookie;
                if (showHelp)
                {
                    Graphics.GetButton("InfoBubble").Clicked += new GuiEventHandler(HideHelp);
                    Graphics.GetButton("Hand").Clicked       += new GuiEventHandler(HideHelp);

                    // The help is removed after an action of length 6 or on a click of the bubble
                    // or hand; HideHelp guards against running twice.
                    Action a = new Action("removeHelp", 6);
                    a.SimpleFinished += new SimpleActionHandler(HideHelp);
                    actionManager.Add(a);
                    helpShown = true;
                }

                recoverHelp = Graphics.Get("RecoverHelp") as GuiGroup;
                recoverHelp.Enabled = recoverHelp.Visible = showHelp;

                RecoverPulse = 100;
            }

            if (running)
            {
                //  Time needed for one heartbeat.
                heartBeatTime += deltaTime;
                // Counts beats. After stayHeartBeats beats the count wraps and a new random
                // gesture starts the next cycle.
                if (heartBeatTime > oneHeartBeat)
                {
                    heartBeatTime = 0;
                    heartBeat++;

                    if (heartBeat >= stayHeartBeats)
                    {
                        heartBeat %= stayHeartBeats;
                        ResetGesture();
                    }

                    Sounds.Get("Heartbeat").Play();
                }

                gestureTime += deltaTime;

                // The pulse climbs by increasePulse per unit of deltaTime and is capped at 200.
                Pulse = System.Math.Min(200, Pulse + deltaTime * increasePulse);

                // Position within the current cycle in fractional beats. With 4 beats per cycle,
                // the gesture slides in during 0..0.3, holds until 3.7, and animates out from 3.7
                // to 4.
                float a = heartBeat + (heartBeatTime / oneHeartBeat);
                float b = 0.3f;
                if (a < b)
                {
                    SetGesturePosition(a / b - 1);
                }
                else if (a < stayHeartBeats - b)
                {
                    SetGesturePosition(0);
                }
                else
                {
                    // A gesture still unmatched at the exit phase becomes a failure here. The
                    // event flag is true for this timeout and false for a wrong match in Match.
                    if (recoverState == RecoverState.Waiting)
                    {
                        recoverState = RecoverState.Failed;

                        Graphics.GetImage("RecoverFailed").Visible = true;
                        if (GestureFailed != null)
                            GestureFailed(this, true);
                    }
                    GestureAnim((a - (stayHeartBeats - b)) / b);
                }
            }

            // The whole element wobbles by ±0.05 once per unit of total time.
            Rotation = Trigonometry.Sin(totalTime * Basic.PI * 2) * 0.05f;

            // Drives this element's own fades and help timer, which live in its private manager
            // rather than a shared one.
            actionManager.Update(deltaTime);

            base.OnRender (deltaTime);
        }

        /// <summary>
        /// Attempts are ignored unless a gesture is waiting, so each cycle can succeed at most
        /// once. A wrong gesture leaves the state Waiting so the player can retry.
        /// </summary>
        public void Match(Gesture gesture)
        {
            if (recoverState != RecoverState.Waiting)
                return;

            float accuracy;
            int i = gestures.MatchIndex(gesture, out accuracy);

            // Accuracy is credited to player 0 on every attempt, whether or not the gesture
            // matched.
            History.SetAccuracy(0, accuracy);

            if (i == gestureIndex)
            {
                recoverState = RecoverState.Succeeded;

                Graphics.GetImage("RecoverSucceeded").Visible = true;
                if (GestureSucceeded != null)
                    GestureSucceeded(this, false);

                // A correct gesture ends the minigame only when the pulse is at or below the
                // target. Otherwise it only shows the success marker and the cycle continues.
                if (Pulse <= RecoverPulse)
                {
                    Hide();
                    boxer.FireRecover();
                }
            }
            else
            {
                if (GestureFailed != null)
                    GestureFailed(this, false);
            }
        }

        private void SetGesturePosition(float factor)
        {
            if (gesture != null)
                gesture.Position = QuadManager.Instance.PixelToUnit(133 + 50 * factor, 131);
        }

        /// <summary>
        /// Success grows the gesture to twice its size while fading it, and failure shrinks it to
        /// nothing. OnRender turns Waiting into Failed before calling this, so the throw is not
        /// reached from there.
        /// </summary>
        private void GestureAnim(float factor)
        {
            if (recoverState == RecoverState.Succeeded)
            {
                gesture.Scale = new Vector2(factor + 1, factor + 1);
                gesture.Alpha = 1 - factor;
            }
            else if (recoverState == RecoverState.Failed)
            {
                gesture.Scale = new Vector2(1 - factor, 1 - factor);
                gesture.Alpha = 1 - factor;
            }
            else
                throw new InvalidOperationException("Invalid recoverState: " + recoverState);
        }

        /// <summary>
        /// Picks a random gesture, shows its texture at native size, hides the previous cycle's
        /// marker, and restores alpha and scale before reopening the state to Waiting.
        /// </summary>
        private void ResetGesture()
        {
            gestureIndex = GameData.Random.Next(gestures.Count);

            IImage image = Graphics.GetImage("RecoverGestureImage");
            image.Quad.Texture = gestureTextures[gestureIndex];
            image.Quad.Size = image.Quad.TextureSize;

            if (recoverState == RecoverState.Succeeded)
                Graphics.GetImage("RecoverSucceeded").Visible = false;
            else if (recoverState == RecoverState.Failed)
                Graphics.GetImage("RecoverFailed"   ).Visible = false;

            GuiGroup gesture = (GuiGroup)Graphics.Get("RecoverGesture");
            gesture.Alpha = 1;
            gesture.Scale = Vector2.One;

            recoverState = RecoverState.Waiting;
        }

        private void HideHelp()
        {
            // The null check makes the 0.5 fade start only once, even if a click and the timer
            // both fire. Show clears the field for the next appearance.
            if (hideHelp == null)
            {
                hideHelp = new Action("hideHelp", 0.5f);
                hideHelp.OnSimpleUpdate += new SimpleActionUpdateHandler(hideHelp_OnSimpleUpdate);
                actionManager.Add(hideHelp);

                recoverHelp.Enabled = false;
            }
        }

        private void HideHelp(IGuiElement element)
        {
            HideHelp();
        }

        /// <summary>
        /// Clears pending actions and fades in over 2; Start runs when the fade finishes.
        /// Difficulty scales with prior knockdowns: one knockdown gives pulse 160 and 6 beats per
        /// cycle, and three or more give the minimum of 3.
        /// </summary>
        public void Show(Boxer boxer, Countdown countdown)
        {
            recoverState = RecoverState.Waiting;
            this.countdown = countdown;
            this.boxer = boxer;
            actionManager.Clear();

            Action action = new FadeInAction(this, 2);
            actionManager.Add(action);
            action.SimpleFinished += new SimpleActionHandler(Start);

            hideHelp = null;

            Visible = true;
            Enabled = true;

            // Starting pulse, cycle length and pulse climb rate are all derived from the boxer's
            // knockdown and recover counts.
            Pulse = 150 + boxer.KnockdownCount * 10;
            stayHeartBeats = System.Math.Max(8 - boxer.KnockdownCount * 2, 3);
            increasePulse = 4 + boxer.RecoverCount;

            totalTime = 0;
            heartBeat = 0;
            gestureTime = 0;
            heartBeatTime = 0;

            if (gesture != null)
                gesture.Alpha = 0;

            Graphics.GetImage("RecoverSucceeded").Visible = false;
            Graphics.GetImage("RecoverFailed"   ).Visible = false;

            // Parks the gesture at its off-screen start so it slides in when the first cycle
            // begins.
            SetGesturePosition(-1);
        }

        public void Hide()
        {
            // The Enabled check makes Hide idempotent, so the fade, Stop and Finished happen once
            // per Show.
            if (Enabled == true)
            {
                FadeOutAction action = new FadeOutAction(this, 2);
                action.SimpleFinished += new SimpleActionHandler(fadeOut_SimpleFinished);
                actionManager.Add(action);

                Enabled = false;

                Stop();

                if (Finished != null)
                    Finished();
            }
        }

        private void Start()
        {
            // Skipped if Hide ran during the fade-in, so the countdown never starts for a
            // dismissed element.
            if (Enabled == true)
            {
                Sounds.Get("RecoverStart").Play();

                running = true;
                Boxer.AttackManager.Clear();

                countdown.Start();
                ResetGesture();
            }
        }

        private void Stop()
        {
            running = false;
            countdown.Finish();
        }

        #region Events
        private void hideHelp_OnSimpleUpdate(float t)
        {
            recoverHelp.Alpha = 1 - t;
        }

        private void fadeOut_SimpleFinished()
        {
            Visible = false;
        }
        #endregion

        /// <summary>
        /// Beats per gesture cycle, overwritten by Show.
        /// </summary>
        private int stayHeartBeats = 4;

        private float totalTime = 0;
        private int heartBeat = 0;
        private float gestureTime = 0;
        private float heartBeatTime = 0;
        private int gestureIndex = 0;
        private RecoverState recoverState = RecoverState.Waiting;

        /// <summary>
        /// Static, so the Rookie help appears at most once across all instances.
        /// </summary>
        private static bool helpShown = false;
        private GuiGroup gesture;
        private GuiGroup recoverHelp;

        private ActionManager actionManager = new ActionManager();
        private Action hideHelp;
        private Countdown countdown;
        private bool running = false;
        
        private ITexture2d[] gestureTextures;
        private Gestures gestures = new Gestures();

        /// <summary>
        /// Seconds per beat; Pulse reads and writes it as 60 divided by this value.
        /// </summary>
        private float oneHeartBeat = 1;
        private float increasePulse = 5;

        private Boxer boxer;

        /// <summary>
        /// Target pulse that the current pulse must be at or below for a correct gesture to end the
        /// minigame.
        /// </summary>
        private float recoverPulse = 0;
    }
}
