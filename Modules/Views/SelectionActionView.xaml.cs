/*
 * Popup window that hides itself as soon as it loses activation, so it stays alive and can be
 * shown again.
 */
using System.Windows;
using System;

namespace Modules.Views
{
    public partial class SelectionActionView : Window
    {
        public SelectionActionView()
        {
            InitializeComponent();
            Deactivated += SelectionActionView_Deactivated;
        }

        private void SelectionActionView_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }
    }
}
