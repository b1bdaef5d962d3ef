/*
 * Builds the in-fight heads-up display from elements that Graphics has registered by name, and
 * keeps it in step with the two boxers and the Game. Each render eases the health and power bars
 * toward the boxers' values. A pressure arrow shows the current and averaged gesture pressure.
 * Gesture icons light a shared overlay, which then fades out through an action run by the GUI's
 * own ActionManager. Reset prepares a round: it takes the current boxers from the game, refills
 * health and power, rebuilds the icon grid and hides the knockdown marks.
 */
namespace PunchNCrunch {
  using System;
  using System.Collections;
  using Purple;
  using Purple.Actions;
  using Purple.Math;
  using Purple.Graphics;
  using Purple.Graphics.Core;
  using Purple.Graphics.Gui;
  using Purple.Graphics.TwoD;

  public class GameGui : GuiGroup {
    public IButton Back;
    public IImage  Exhausted;

    public RecoverElement RecoverElement;

    Image consoleTop;
    GuiProgressBar        playerHealth, playerPower;
    GuiProgressBar        enemyHealth, enemyPower;
    GuiText               gameTimeText;
    GuiText               scoreText;
    IImage                pressure, arrow;
    Image                 center, left, right, leftName, rightName;
    Image[]               knockdownLeft, knockdownRight;
    Game                  game;
    Boxer                 player, enemy;
    int                   time;
    /// <summary>
    /// pressureSum and pressureSamples accumulate only in-range pressure samples until EndPressure
    /// averages and clears them.
    /// </summary>
    float                 pressureSum, pressureSamples;
    SortedList            iconNames;
    IImage                overlay;
    IImage                dodgeLeft, dodgeRight, dodgeBack, defend;
    ActionManager         actionManager;
    Purple.Actions.Action fadeOutIcon;
    float                 averagePressure;

    public float AveragePressure {
      get { return averagePressure; }
    }

    /// <summary>
    /// Every element named here must already be registered in Graphics, otherwise Get throws
    /// ArgumentException.
    /// </summary>
    public GameGui(Game game, Boxer player, Boxer enemy) {
      this.game = game;
      this.player = player;
      this.enemy = enemy;
      actionManager = new ActionManager();
      iconNames = new SortedList();

      // The console parts come from the fight screen's resource script; the names show the two
      // boxers.
      consoleTop = (Image)Graphics.Get("ConsoleTop");
      left = (Image)Graphics.Get("LeftHud");
      right = (Image)Graphics.Get("RightHud");
      leftName = (Image)Graphics.Get("LeftName");
      leftName.Texture = player.Name;
      rightName = (Image)Graphics.Get("RightName");
      rightName.Texture = enemy.Name;
      playerHealth = (GuiProgressBar)Graphics.Get("PlayerHealth");
      playerPower = (GuiProgressBar)Graphics.Get("PlayerPower");
      enemyHealth = (GuiProgressBar)Graphics.Get("EnemyHealth");
      enemyPower = (GuiProgressBar)Graphics.Get("EnemyPower");
      gameTimeText = (GuiText)Graphics.Get("GameTime");
      scoreText = (GuiText)Graphics.Get("Score");
      pressure = Graphics.GetImage("Pressure");
      arrow = Graphics.GetImage("Arrow");
      overlay = Graphics.GetImage("Overlay");
      dodgeLeft = Graphics.GetImage("DodgeLeft");
      dodgeRight = Graphics.GetImage("DodgeRight");
      dodgeBack = Graphics.GetImage("DodgeBack");
      defend = Graphics.GetImage("Defend");
      knockdownLeft = (Image[])Graphics.Get("KnockdownLeft");
      knockdownRight = (Image[])Graphics.Get("KnockdownRight");
      center = (Image)Graphics.Get("Center");
      Exhausted = Graphics.GetImage("Exhausted");
      Back = Graphics.GetButton("Back");
      RecoverElement = (RecoverElement)Graphics.Get("RecoverElement");

      foreach (IGuiElement element in new IGuiElement[] { consoleTop, left, right, leftName, rightName,
        playerHealth, playerPower, enemyHealth, enemyPower, gameTimeText, scoreText, pressure, arrow,
        overlay, dodgeLeft, dodgeRight, dodgeBack, defend })
        Add(element);
      // The loop uses the left array's length for both arrays, so KnockdownRight needs at least as
      // many images as KnockdownLeft.
      for (int i = 0; i < knockdownLeft.Length; i++) {
        Add(knockdownLeft[i]);
        Add(knockdownRight[i]);
      }
      Add(center);
      Add(Exhausted);
      Add(Back);
      Add(RecoverElement);

      // Nothing shows until used, and fight gestures only count while the recover panel is hidden.
      overlay.Alpha = 0.0f;
      Exhausted.Alpha = 0.0f;
      RecoverElement.Visible = false;
      RecoverElement.Enabled = false;
    }

    /// <summary>
    /// Lights one mark per knockdown for each side. If either count exceeds its images, nothing
    /// changes. Marks are only turned off again by Reset.
    /// </summary>
    public void Knockdown(Boxer player, Boxer enemy) {
      if (player.KnockdownCount > knockdownLeft.Length)
        return;
      if (enemy.KnockdownCount > knockdownRight.Length)
        return;

      for (int i = 0; i < player.KnockdownCount; i++)
        knockdownLeft[i].Alpha = 1.0f;

      for (int i = 0; i < enemy.KnockdownCount; i++)
        knockdownRight[i].Alpha = 1.0f;
    }

    /// <summary>
    /// Samples between 0.02 and 1.001 count toward the average; anything else centres the arrow at
    /// 0.5 without being counted.
    /// </summary>
    public void SetPressure(float pressure) {
      if (pressure >= 0.02f && pressure <= 1.001f) {
        pressureSum += pressure;
        pressureSamples++;

        SetInternalPressure(pressure);
      } else {
        SetInternalPressure(0.5f);
      }
    }

    void SetInternalPressure(float pressure) {
      arrow.Visible = pressure > 0.0001f;
      // Linear blend between two registered positions: 1 puts the arrow at ArrowLeft, 0 at
      // ArrowRight, and 0.25 gives 0.25 * ArrowLeft + 0.75 * ArrowRight.
      arrow.Position = (Vector2)Graphics.Get("ArrowLeft") * pressure + (Vector2)Graphics.Get("ArrowRight") * (1.0f - pressure);
    }

    public void EndPressure() {
      if (pressureSamples != 0.0f) {
        // The average is boosted by 20% and capped at 1. Samples of 0.5 and 0.7 average 0.6 and
        // give 0.72, while an average of 0.9 becomes 1.
        averagePressure = Math.Min(1.0f, pressureSum / pressureSamples * 1.2f);
        SetInternalPressure(averagePressure);
      } else {
        SetInternalPressure(0.5f);
        // With no samples the arrow is centred, but the reported average is 0.
        averagePressure = 0.0f;
      }
      pressureSum = 0.0f;
      pressureSamples = 0.0f;
    }

    public void HideGesture() {
      overlay.Alpha = 0.0f;
    }

    /// <summary>
    /// The player's own icons are checked before the fixed dodge and defend names; an unknown name
    /// leaves the overlay unchanged.
    /// </summary>
    public void ShowGesture(string name) {
      if (iconNames.Contains(name)) {
        IImage image = (IImage)iconNames[name];
        OverlayImage(image);
      } else if (name == "Dodge.Begin.Left") {
        OverlayImage(dodgeLeft);
      } else if (name == "Dodge.Begin.Right") {
        OverlayImage(dodgeRight);
      } else if (name == "Dodge.Begin.Back") {
        OverlayImage(dodgeBack);
      } else if (name == "Defend.Begin") {
        OverlayImage(defend);
      }
    }

    void OverlayImage(IImage image) {
      // Finishing the running fade first means only one fade ever drives the overlay's alpha.
      if (fadeOutIcon != null)
        fadeOutIcon.Finish();

      fadeOutIcon = new Purple.Actions.Action("fadeOutIcon", 3.0f, overlay);
      fadeOutIcon.OnUpdate += fadeOutIcon_OnUpdate;
      actionManager.Add(fadeOutIcon);

      // The overlay is moved onto the chosen icon; its alpha comes only from the fade's update
      // handler.
      overlay.Position = image.Position;
    }

    public void Reset() {
      center.Visible = false;
      GameTime = GameData.RoundTime;
      left.Quad.Texture = player.LeftHud;
      right.Quad.Texture = enemy.RightHud;

      // From here the current player and enemy come from the game, and the rest of Reset uses
      // them.
      player = game.CurrentPlayer;
      enemy = game.CurrentEnemy;

      enemy.Power = enemy.MaxPower; player.Power = player.MaxPower;
      playerPower.Total = player.MaxPower; enemyPower.Total = enemy.MaxPower;
      // Totals are set to full while the displayed values start at 0, so OnRender visibly fills
      // the bars at the start of each round.
      playerPower.Current = 0; enemyPower.Current = 0;

      enemy.Health = enemy.MaxHealth; player.Health = player.MaxHealth;
      playerHealth.Total = player.MaxHealth; enemyHealth.Total = enemy.MaxHealth;
      playerHealth.Current = 0; enemyHealth.Current = 0;

      // The icon grid is rebuilt for the current player and then hidden.
      ResetIcons();
      SetIconsAlpha(0);
      for (int i = 0; i < knockdownLeft.Length; i++) {
        knockdownLeft[i].Alpha = 0;
        knockdownRight[i].Alpha = 0;
      }
    }

    /// <summary>
    /// Icons never exceed half of the requested alpha; for example, 1 becomes 0.5.
    /// </summary>
    public void SetIconsAlpha(float alpha) {
      float a = alpha * 0.5f;
      foreach (DictionaryEntry de in iconNames)
        (de.Value as IImage).Alpha = a;
      dodgeLeft.Alpha = a;
      dodgeRight.Alpha = a;
      dodgeBack.Alpha = a;
      defend.Alpha = a;
    }

    /// <summary>
    /// Previous icons are removed from the children before the table is cleared, otherwise they
    /// would stay on screen.
    /// </summary>
    void ResetIcons() {
      // Remove all icons
      foreach (DictionaryEntry de in iconNames)
        Children.Remove((IGuiElement)de.Value);
      iconNames.Clear();

      int count = 0;
      foreach (Icon icon in player.Icons) {
        // Special attacks get no grid icon.
        if (icon.Name.IndexOf("Attack.Special") != -1)
          continue;

        Image i = new Image(icon.Texture);
        // The grid fills downward in columns of 8. Icon 10 sits at x = 0.04 + 1 * 0.10 = 0.14 and
        // y = 0.20 + 2 * 0.088 = 0.376.
        int row = count / 8, column = count % 8;
        i.Position = new Vector2(0.04f + row * 0.10f, 0.20f + column * 0.088f);
        i.Alpha = 0.5f;
        Children.Add(i);
        // SortedList.Add throws if two icons share a name.
        iconNames.Add(icon.Name, i);
        count++;
      }
    }

    public float GameTime {
      get { return time; }
      set {
        // Fractions are truncated, so 59.7 shows as 59.
        time = (int)value;
        gameTimeText.Text = time.ToString();
        gameTimeText.Update(Color.Empty);
      }
    }

    public void SetCenter(ITexture2d gfx) {
      if (gfx == null) {
        center.Visible = false;
        return;
      }
      center.Texture = gfx;
      center.Visible = true;
    }

    public int Score {
      get { return game.Score; }
      set {
        if (value != game.Score) {
          game.Score = value;
          // The text is refreshed only when the score changes, padded to six digits: 1234 shows as
          // "001234".
          scoreText.Text = game.Score.ToString("000000");
          scoreText.Update(Color.Empty);
        }
      }
    }

    public override void OnRender(float deltaTime) {
      // The action manager is updated first so the overlay fade advances before drawing.
      actionManager.Update(deltaTime);

      // Each frame closes 5 * deltaTime of the gap. At 0.02 s per frame, a bar 50 away moves 5.
      float factor = 5.0f * deltaTime;
      playerHealth.Current -= (playerHealth.Current - player.Health) * factor;
      enemyHealth.Current -= (enemyHealth.Current - enemy.Health) * factor;
      playerPower.Current -= (playerPower.Current - player.Power) * factor;
      enemyPower.Current -= (enemyPower.Current - enemy.Power) * factor;
      base.OnRender(deltaTime);
    }

    void fadeOutIcon_OnUpdate(IAction action, float t) {
      // Fully visible at the start of the fade and invisible when t reaches 1.
      overlay.Alpha = 1.0f - t;
    }
  }
}
