/*
 * Backs the workspace tab: it shows the workspace name, colour, size, position and alert radius
 * from LSSettings and writes edits back. Numbers are held as strings for the bound text fields and
 * parsed only when an apply command runs. Both apply commands save every field, tell the remote UI
 * with WORKSPACE_CHANGED and log a message. A colour chosen in the modal picker, like any text
 * edit, stays local until an apply.
 */
using System;
using System.Windows.Media;

using HolodeckClient.Event;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

using System.Windows.Input;

namespace HolodeckClient.Workspace.TabViewModel
{
    public class WorkspaceViewModel : BindableBase
    {
        #region private members
        private string workspaceName;
        private System.Windows.Media.Color workspaceColor;

        /// <summary>
        /// Strings, so any text typed in can be held without a conversion error; parsing happens in
        /// SaveConfigSettings.
        /// </summary>
        private string length;
        private string width;
        private string height;
        private string positionX;
        private string positionY;
        private string positionZ;
        /// <summary>
        /// Bound as TargetRadius but read from and saved to LSSettings.WorkspaceAlertRadius.
        /// </summary>
        private string targetRadius;
        #endregion

        #region properties
        public string WorkspaceName
        {
            get
            {
                return workspaceName;
            }

            set
            {
                SetProperty(ref workspaceName, value, "WorkspaceName");
            }
        }

        public Color WorkspaceColor
        {
            get
            {
                return workspaceColor;
            }

            set
            {
                SetProperty(ref workspaceColor, value, "WorkspaceColor");
            }
        }

        public string Length
        {
            get
            {
                return length;
            }

            set
            {
                SetProperty(ref length, value, "Length");
            }
        }

        public string Width
        {
            get
            {
                return width;
            }

            set
            {
                SetProperty(ref width, value, "Width");
            }
        }

        public string Height
        {
            get
            {
                return height;
            }

            set
            {
                SetProperty(ref height, value, "Height");
            }
        }

        public string PositionX
        {
            get
            {
                return positionX;
            }

            set
            {
                SetProperty(ref positionX, value, "PositionX");
            }
        }


        public string PositionY
        {
            get
            {
                return positionY;
            }

            set
            {
                SetProperty(ref positionY, value, "PositionY");
            }
        }

        public string PositionZ
        {
            get
            {
                return positionZ;
            }

            set
            {
                SetProperty(ref positionZ, value, "PositionZ");
            }
        }

        public string TargetRadius
        {
            get
            {
                return targetRadius;
            }

            set
            {
                SetProperty(ref targetRadius, value, "TargetRadius");
            }
        }
        #endregion

        public WorkspaceViewModel()
        {
            // The command parameter is ignored by all three commands.
            ApplyNameCommand = new RelayCommand((_) => ApplyNameClick());
            ApplyDimensionsCommand = new RelayCommand((_) => ApplyDimensionsClick());
            SelectColorCommand = new RelayCommand((_) => SelectColorClick());

            WorkspaceName = LSSettings.WorkspaceName;
            // The colour is stored in settings in RGBA form and converted both ways through
            // Helper.
            WorkspaceColor = Helper.RGBAToColor(LSSettings.WorkspaceColor);
            // ToString and the later Single.TryParse both use the current culture, so 2.5 shows as
            // "2.5" or "2,5" and parses back the same way on that machine.
            Length = LSSettings.WorkspaceLength.ToString();
            Width = LSSettings.WorkspaceWidth.ToString();
            Height = LSSettings.WorkspaceHeight.ToString();
            PositionX = LSSettings.WorkspacePositionX.ToString();
            PositionY = LSSettings.WorkspacePositionY.ToString();
            PositionZ = LSSettings.WorkspacePositionZ.ToString();
            TargetRadius = LSSettings.WorkspaceAlertRadius.ToString();
        }

        /// <summary>
        /// Only the name is refreshed when the tab is selected; the other fields keep any unapplied
        /// edits.
        /// </summary>
        internal void OnTabSelected()
        {
            WorkspaceName = LSSettings.WorkspaceName;
        }

        #region Commands
        private ICommand applyNameCommand;
        private ICommand selectColorCommand;
        private ICommand applyDimensionsCommand;

        public ICommand ApplyNameCommand
        {
            get
            {
                return applyNameCommand;
            }

            set
            {
                SetProperty(ref applyNameCommand, value, "ApplyNameCommand");
            }
        }

        public ICommand SelectColorCommand
        {
            get
            {
                return selectColorCommand;
            }

            set
            {
                SetProperty(ref selectColorCommand, value, "SelectColorCommand");
            }
        }

        public ICommand ApplyDimensionsCommand
        {
            get
            {
                return applyDimensionsCommand;
            }

            set
            {
                SetProperty(ref applyDimensionsCommand, value, "ApplyDimensionsCommand");
            }
        }

        private void ApplyNameClick()
        {
            // Does exactly what ApplyDimensionsClick does, so applying the name also saves the
            // size, position, colour and radius fields.
            SaveConfigSettings();
            LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.WORKSPACE_CHANGED);
            LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Configurations applied");
        }

        private void SelectColorClick()
        {
            // The picker starts at the current colour; any exception it throws is swallowed and
            // the colour stays unchanged.
            try
            {
                HolodeckControlCenter_UserInterface.ColorPickerHCC colorPickerHCC = new HolodeckControlCenter_UserInterface.ColorPickerHCC(WorkspaceColor);
                bool? dialogResult = colorPickerHCC.ShowDialog();

                // ShowDialog blocks until the picker closes; a false or null result leaves the
                // colour unchanged.
                if (dialogResult == true)
                    WorkspaceColor = colorPickerHCC.SelectedColor;
            }
            catch
            {

            }
        }

        private void ApplyDimensionsClick()
        {
            // Saves all fields, then the remote UI is told to pick up the change and a log entry
            // is written.
            SaveConfigSettings();
            LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.WORKSPACE_CHANGED);
            LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Configurations applied");
        }

        private void SaveConfigSettings()
        {
            // Reloads ConfigManager from disk first, which throws away any of its in-memory
            // changes not yet saved before the assignments below.
            ConfigManager.LoadSettings();

            LSSettings.WorkspaceName        = WorkspaceName;
            LSSettings.WorkspaceColor       = Helper.ColorToRGBA(WorkspaceColor);

            float floatBuffer;
            // Each field that fails to parse, such as "" or "abc", gets its default rather than
            // the previous value; "2.5" in an invariant-style culture stores 2.5.
            if(Single.TryParse(Length, out floatBuffer))
            {
                LSSettings.WorkspaceLength      = floatBuffer;
            }
            else
            {
                LSSettings.WorkspaceLength = LSSettings.defaultWorkspaceLength;
            }

            if (Single.TryParse(Width, out floatBuffer))
            {
                LSSettings.WorkspaceWidth = floatBuffer;
            }
            else
            {
                LSSettings.WorkspaceWidth = LSSettings.defaultWorkspaceWidth;
            }

            if (Single.TryParse(Height, out floatBuffer))
            {
                LSSettings.WorkspaceHeight = floatBuffer;
            }
            else
            {
                LSSettings.WorkspaceHeight = LSSettings.defaultWorkspaceHeight;
            }

            if (Single.TryParse(PositionX, out floatBuffer))
            {
                LSSettings.WorkspacePositionX = floatBuffer;
            }
            else
            {
                LSSettings.WorkspacePositionX = LSSettings.defaultWorkspacePositionX;
            }

            if (Single.TryParse(PositionY, out floatBuffer))
            {
                LSSettings.WorkspacePositionY = floatBuffer;
            }
            else
            {
                LSSettings.WorkspacePositionY = LSSettings.defaultWorkspacePositionY;
            }

            if (Single.TryParse(positionZ, out floatBuffer))
            {
                LSSettings.WorkspacePositionZ = floatBuffer;
            }
            else
            {
                LSSettings.WorkspacePositionZ = LSSettings.defaultWorkspacePositionZ;
            }

            if (Single.TryParse(TargetRadius, out floatBuffer))
            {
                LSSettings.WorkspaceAlertRadius = floatBuffer;
            }
            else
            {
                LSSettings.WorkspaceAlertRadius = LSSettings.defaultWorkspaceAlertRadius;
            }

            // Writes the file; while an invite is active, ConfigManager first restores its
            // protected keys from disk.
            ConfigManager.SaveSettings();
        }
        #endregion
    }
}
