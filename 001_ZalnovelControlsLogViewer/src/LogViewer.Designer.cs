using System;

namespace Zalnovel.Controls.LogViewer
{
	partial class LogViewer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// LogViewer
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "LogViewer";
			this.Size = new System.Drawing.Size(397, 308);
			this.SizeChanged += new System.EventHandler(this.LogViewer_SizeChanged);
			this.MouseLeave += new System.EventHandler(this.LogViewer_MouseLeave);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
