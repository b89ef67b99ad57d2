/*
 * Editor control for EPI commands that accepts only EpiCommand instances and otherwise relies on
 * the base CommandEditor; its designer part sets only font-based scaling and the control name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalnovel.Tools.Upc.Eftpos;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Epi
{
  public class EpiCommandEditor : CommandEditor
  {
    public EpiCommandEditor()
    {
      InitializeComponent();
    }

    public override void SetCurrentCommand(IProtocolCommand command)
    {
      // Checking before the base call keeps the base editor from ever receiving a non-EPI command;
      // any other type, including null, throws.
      if (!(command is EpiCommand)) throw new Exception("Wrong type of command");
      base.SetCurrentCommand(command);
    }

    protected override void Dispose(bool disposing)
    {
      // The designer container is released only on explicit disposal, not when called from a
      // finalizer.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // EpiCommandEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "EpiCommandEditor";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
