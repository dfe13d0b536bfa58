/*
 * Shows a fixed-size, centered message window that refuses to close, including through Close(),
 * until CanClose is set to true. InitializeComponent builds a label filling the 322 by 72 client
 * area, loads the form icon from the TWaitForm resources and hooks the Closing event. The
 * constructor clears CanClose after building the form. The same unit also holds two attribute
 * classes in Borland.Delphi, each with a MetaClass whose Create returns a new attribute.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using BorRTL = Borland.Delphi;

namespace WaitForm
{
	[BorRTL.TUnitName("WaitForm")]
	public class TWaitForm : System.Windows.Forms.Form
	{
		#region Fields

		private System.ComponentModel.Container Components = null;
		/// <summary>
		/// Public so callers can set the message text; it fills the form and centres its text.
		/// </summary>
		public System.Windows.Forms.Label MsgLabel = null;

		/// <summary>
		/// Read by TWaitForm_Closing on every close attempt; while false, closing is cancelled.
		/// </summary>
		internal bool FCanClose;

		#endregion

		#region

		[System.ComponentModel.Browsable(false)]
		public bool CanClose
		{
			get  { return FCanClose; }
			set
			{
				FCanClose = value;
			}
		}

		#endregion

		#region Initialization

		void InitializeComponent() {
			System.Resources.ResourceManager ResourceRetriever = new System.Resources.ResourceManager(typeof(TWaitForm));
			MsgLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.MsgLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MsgLabel.Location = new System.Drawing.Point(0, 0);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(322, 72);
			this.MsgLabel.TabIndex = 0;
			this.MsgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 72);
			this.Controls.Add(this.MsgLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(ResourceRetriever.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TWaitForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WinForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TWaitForm_Closing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Example: with CanClose false, Close() raises Closing, e.Cancel becomes true and the form
		/// stays open. After CanClose = true, the same call closes it.
		/// </summary>
		void TWaitForm_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e) {
			e.Cancel = !FCanClose;
		}

		#endregion

		#region Constructors and destructors

		/// <summary>
		/// Disposes Components only on an explicit Dispose with a non-null container, then always
		/// lets the base Form release its own resources.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing && Components != null)
			{
				Components.Dispose();
			}
			base.Dispose(Disposing);
		}
		#region Construction and Destruction

		public TWaitForm()
		{
			InitializeComponent();
			// Set after InitializeComponent, so the form starts in the no-close state.
			FCanClose = false;
		}

		/// <summary>
		/// Runs the Units.WaitForm class constructor before the form type is used.
		/// </summary>
		static TWaitForm()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.WaitForm).TypeHandle);
		}
		#endregion
		#endregion

		#region Nested classes

		[System.Runtime.InteropServices.ComVisible(false)]
		[System.CLSCompliant(false)]
		public class MetaClass : BorRTL.TClass
		{
			public static MetaClass Instance;
			public MetaClass()
			{
				this.FInstanceTypeHandle = typeof(TWaitForm).TypeHandle;
			}
			static MetaClass()
			{
				Instance = new MetaClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TWaitForm).TypeHandle);
			}
			virtual public System.Object Create()
			{
				System.Object Result = default(System.Object);

				Result = new TWaitForm();
				return Result ;
			}
		}
		#endregion
	}
}

namespace Borland
{
	namespace Delphi
	{
		/// <summary>
		/// Attribute with no data and default AttributeUsage; its static constructor runs the
		/// Units.System class constructor.
		/// </summary>
		[BorRTL.TUnitName("Borland.Delphi.System")]
		public class TLibraryAttribute : global::System.Attribute
		{
			#region Construction and Destruction

			static TLibraryAttribute()
			{
				global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.System).TypeHandle);
			}

			public TLibraryAttribute()
			{
			}

			#endregion
			#region Nested classes

			[global::System.CLSCompliant(false)]
			[global::System.Runtime.InteropServices.ComVisible(false)]
			public class MetaClass : BorRTL.TClass
			{
				public static MetaClass Instance;
				public MetaClass()
				{
					this.FInstanceTypeHandle = typeof(TLibraryAttribute).TypeHandle;
				}
				static MetaClass()
				{
					Instance = new MetaClass();
					global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TLibraryAttribute).TypeHandle);
				}
				virtual public global::System.Object Create()
				{
					global::System.Object Result = default(global::System.Object);

					Result = new TLibraryAttribute();
					return Result ;
				}
			}
			#endregion
		}
	}
}

namespace Borland
{
	namespace Delphi
	{
		/// <summary>
		/// Same empty shape as TLibraryAttribute, but AttributeUsage limits it to enum
		/// declarations.
		/// </summary>
		[BorRTL.TUnitName("Borland.Delphi.System")]
		[global::System.AttributeUsageAttribute(AttributeTargets.Enum)]
		public class TSubrangeAttribute : global::System.Attribute
		{
			#region Construction and Destruction

			static TSubrangeAttribute()
			{
				global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.System).TypeHandle);
			}

			public TSubrangeAttribute()
			{
			}

			#endregion
			#region Nested classes

			[global::System.Runtime.InteropServices.ComVisible(false)]
			[global::System.CLSCompliant(false)]
			public class MetaClass : BorRTL.TClass
			{
				public static MetaClass Instance;
				public MetaClass()
				{
					this.FInstanceTypeHandle = typeof(TSubrangeAttribute).TypeHandle;
				}
				static MetaClass()
				{
					Instance = new MetaClass();
					global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TSubrangeAttribute).TypeHandle);
				}
				/// <summary>
				/// Builds a new, empty attribute instance typed as object.
				/// </summary>
				virtual public global::System.Object Create()
				{
					global::System.Object Result = default(global::System.Object);

					Result = new TSubrangeAttribute();
					return Result ;
				}
			}
			#endregion
		}
	}
}
