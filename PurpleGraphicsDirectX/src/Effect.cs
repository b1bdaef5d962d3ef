using System;

using Purple.Graphics.Effect;
using System.IO;
using Purple.Tools;

namespace Purple.Graphics.DirectX
{
	using DirectX = Microsoft.DirectX.Direct3D;

	/// <summary>
	/// This class represents an effect.
	/// </summary>
	public partial class Effect : IEffect, IMultiPassApply, IShaderConstantHolder, System.IDisposable, IRecoverAble
	{
		#region members
		private DirectX.Effect dxEffect = null;
		private MemoryStream recreateStream = null;
		private Techniques techniques = new Techniques();

		public Techniques Techniques
		{
			get{return techniques;}
			set{techniques = value;}
		}
	
		public int TechniqueIndex
		{
			get{return techniqueIndex;}
			set
			{
				techniqueIndex = value;
				SetTechnique(value);
			}
		}

		public Technique Technique
		{
			get{return techniques[this.techniqueIndex];}
		}

		private string name = "";
		private ShaderConstants constants = new ShaderConstants();

		private int pass;
		private StateRollback rollback;

		private int techniqueIndex = 0;
		private DirectX.EffectHandle[] techniqueHandles;


		internal DirectX.EffectHandle[] TechniqueHandles
		{
			get{return techniqueHandles;}
			set{techniqueHandles = value;}
		}
		#endregion

		#region construction / destruction
		/// <summary>
		/// internal ctor to create an DirectXEffect from an existing DirectX.Effect
		/// object. Intended to be used only internally.
		/// </summary>
		/// <param name="dxEffect"></param>
		internal Effect(DirectX.Effect dxEffect)
			: this(dxEffect, null)
		{
		}

		/// <summary>
		/// Registers the effect for device-loss handling as soon as it exists. If a source stream
		/// is given, its bytes are copied into a private MemoryStream so that Recreate can
		/// recompile even after the caller's stream is closed. Without a stream, Recreate throws.
		/// </summary>
		internal Effect(DirectX.Effect dxEffect, Stream stream)
		{
			this.dxEffect = dxEffect;
			Device.Self.AddRecoverable(this);

			if (stream != null)
			{
				recreateStream = new MemoryStream();
				StreamHelper.Copy(stream, recreateStream);
			}
		}
		#endregion

		#region public members
		/// <summary>
		/// Gives access to the name of the effect as given by the user.
		/// </summary>
		public string Name
		{
			get {return name;}
			set {name = value;}
		}

		/// <summary>
		/// Gives access to the effects list of shader constants.
		/// </summary>
		public ShaderConstants Constants
		{
			get{return constants;}
		}

		/// <summary>
		/// Updates and uploads the shader constants defined by this effect.
		/// </summary>
		public void UploadConstants()
		{
			// Every constant is refreshed first, but for a parent with children only the children
			// are uploaded. The parent's own combined value is not sent in that case.
			for (int i = 0; i < constants.Count; i++)
			{
				ShaderConstantWrapper wrapper = constants[i] as ShaderConstantWrapper;
				wrapper.Update();
				// Constants are assumed to be ShaderConstantWrapper instances; any other type
				// yields null from the as-cast and fails on Update.
				if (wrapper.Children.Count != 0 ) // if we have children do not bother with the 
				{																								// more complex parent, they should be non-volatile
					for (int j = 0; j < wrapper.Children.Count; j++)
					{
						SetConstant(wrapper.Children[j] as ShaderConstantWrapper);
					}
				}
				else
				{
					SetConstant(wrapper);
				}
			}
		}
		#endregion

		#region DirectX.Effect wrapper functions

		int IMultiPassApply.Begin()
		{
			return Begin(StateRollback.Instance);
		}

		public int Begin(StateRollback rollback)
		{
			// The rollback is reset and installed on the state manager before Begin. The effect is
			// told not to save state, so restoring the render states changed during the passes
			// depends entirely on this rollback being flushed in End.
			this.rollback = rollback;
			rollback.Reset();
			Device.Self.StateManager.Rollback = rollback;

			return dxEffect.Begin(DirectX.FX.DoNotSaveState); // cause we handle state stuff ;)
		}

		public void BeginPass(int pass)
		{
			// Constants are uploaded before the pass begins, so values changed between passes take
			// effect. Inside a pass, CommitChanges repeats the upload.
			UploadConstants();
			dxEffect.BeginPass(pass);
			this.pass = pass;
		}

		public void CommitChanges()
		{
			UploadConstants();
			dxEffect.CommitChanges();
		}

		public void EndPass()
		{
			dxEffect.EndPass();
		}

		public void End()
		{
			dxEffect.End();
			Device.Self.StateManager.FlushRollback();
		}


		/// <summary>
		/// Requires techniqueHandles to be filled; the index is not range-checked beyond the array
		/// access.
		/// </summary>
		public void SetTechnique(int techniqueNum)
		{
			dxEffect.Technique = techniqueHandles[techniqueNum];
		}

		/// <summary>
		/// Checks if a technique is valid for Hw. In difference to the DirectX implementation it handles
		/// minimum techniques, and checks the annotations, if isMinimum = true and complete technique is invalid
		/// </summary>
		/// <param name="techniqueIndex"></param>
		/// <returns></returns>
		public bool IsTechniqueValid(int techniqueIndex)
		{
			// A technique the hardware rejects still counts as valid when its annotations contain
			// "isMinimum" set to true. This lets a fallback technique be chosen on weaker
			// hardware.
			if (dxEffect.IsTechniqueValid(techniqueHandles[techniqueIndex]))
				return true;
			else
				 return Techniques[techniqueIndex].Annotations.Contains("isMinimum") && (bool) Techniques[techniqueIndex].Annotations["isMinimum"];
        }
        #endregion

		#region IDisposable implementation
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// Destroy the effect
		/// </summary>
		private void Dispose(bool flag)
		{
			if (dxEffect != null)
			{
				dxEffect.Dispose();
				dxEffect = null;
			}
		}
		#endregion

		#region IRecoverable Implementation
		public void Release()
		{
			if (dxEffect != null)
				dxEffect.OnLostDevice();
		}

		public void Recover()
		{
			if (dxEffect != null)
				dxEffect.OnResetDevice();
		}

		/// <summary>
		/// Order matters: the old effect is disposed and the stream rewound to 0 before
		/// recompiling, since an earlier compile left the position at the end. Techniques,
		/// constants and handles are then cleared so FillEffect rebuilds them for the new effect
		/// instead of appending to stale entries.
		/// </summary>
		public void Recreate()
		{
			Log.Spam("Recreate effect!");
			// A disposed effect stays disposed.
			if (dxEffect == null)
				return;
			if (recreateStream == null)
				throw new Exception("Can't recreate the stream since there is no recreation data!");

			// discard the current effect

			dxEffect.Dispose();
			recreateStream.Position = 0;

			// recreate the DirectX.Effect stuff

			dxEffect = Device.DXEffectCompiler.CompileD3D(recreateStream);

			// reset the members we shall fill up with fillEffect again
			techniques = new Techniques();
			constants = new ShaderConstants();
			techniqueHandles = null;

			Device.DXEffectCompiler.FillEffect(this, dxEffect);
		}
		#endregion
	
		/// <summary>
		/// Scans forward from startIndex and returns the first technique the hardware accepts,
		/// including minimum techniques. It returns -1 after logging when none remains, and also
		/// when startIndex is already past the last technique.
		/// </summary>
		public int FindNextValidTechnique(int startIndex)
		{
			for (int i = startIndex; i < techniques.Count; i++)
			{
				if (IsTechniqueValid(i))
					return i;
			}
			Log.Warning("No minimum technique found!");
			return -1;
		}
	}
}
