/*
 * Shows the version and build strings passed to its constructor, each after a fixed prefix, in a
 * fixed-size dialog.
 */
using System;
using System.Windows.Forms;

namespace DraneVo {
    public partial class AboutStudio : Form {

        public AboutStudio(String versionString, String gitsha) {
            InitializeComponent();
            versionLabel.Text = String.Format("Version {0}", versionString);
            shaLabel.Text = String.Format("Build {0}", gitsha);
        }
    }
}
