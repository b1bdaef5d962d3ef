/*
 * Keeps one global name-to-object table filled by resource scripts, and records which script file
 * contributed which names. Load runs each file's script once and merges its results into the
 * shared table. Unload removes that file's names and disposes any disposable values. The typed
 * getters cast the result of Get, so a missing name raises ArgumentException and a wrong type
 * raises InvalidCastException.
 */
namespace PunchNCrunch {
  using System;
  using System.Collections;
  using Purple;
  using Purple.Graphics;
  using Purple.Graphics.Core;
  using Purple.Graphics.Effect;
  using Purple.Graphics.Gui;
  using Purple.Math;
  using Purple.Scripting;
  using Purple.Scripting.Resource;

  public class Graphics {
    public static Hashtable Modules {
      get { return modules; }
    }
    public static Hashtable Variables {
      get { return variables; }
    }

    public static bool Contains(string str) {
      return variables.Contains(str);
    }

    public static object Get(string str) {
      if (!variables.Contains(str))
        throw new ArgumentException("Str: " + str);
      return variables[str];
    }

    public static IImage GetImage(string str) {
      return (IImage)Get(str);
    }
    public static IButton GetButton(string str) {
      return (IButton)Get(str);
    }
    public static IEffect GetEffect(string str) {
      return (IEffect)Get(str);
    }
    public static int GetInt(string str) {
      return (int)Get(str);
    }
    public static Vector2 GetVector2(string str) {
      return (Vector2)Get(str);
    }
    public static IGuiSwitch GetSwitch(string str) {
      return (IGuiSwitch)Get(str);
    }
    public static IGuiProgressBar GetProgressBar(string str) {
      return (IGuiProgressBar)Get(str);
    }
    public static IGuiSlider GetSlider(string str) {
      return (IGuiSlider)Get(str);
    }
    public static GuiScrollList GetScrollList(string str) {
      return (GuiScrollList)Get(str);
    }
    public static IGuiText GetText(string str) {
      return (IGuiText)Get(str);
    }
    public static ITexture2d GetTexture(string str) {
      return (ITexture2d)Get(str);
    }

    public static Variables Load(string file) {
      // A file already loaded returns its cached results without running the script again.
      if (modules.Contains(file))
        return modules[file] as Variables;

      Purple.Graphics.Device device = Purple.Graphics.Device.Instance;
      ResourceParser parser = new ResourceParser();
      parser.LoadFile(file);
      Variables variables = parser.Execute();
      modules.Add(file, variables);
      foreach (DictionaryEntry de in variables)
        Graphics.variables.Add(de.Key, de.Value);
      return variables;
    }

    public static void Unload(string file) {
      if (!modules.Contains(file))
        return;
      Variables variables = (Variables)modules[file];
      // Each name is removed from the shared table and its value disposed, so objects already
      // fetched from an unloaded file must not be used afterwards.
      foreach (DictionaryEntry de in variables) {
        Graphics.variables.Remove(de.Key);
        IDisposable disposable = de.Value as IDisposable;
        if (disposable != null)
          disposable.Dispose();
      }
      modules.Remove(file);
    }

    static Hashtable modules = new Hashtable();
    static Hashtable variables = new Hashtable();
  }
}
