/*
 * Collects and checks the settings for a multi-step configuration run over the selected devices,
 * then hands them back to the form that opened it. The five step toggle buttons write into one
 * shared AutoConfigurationSteps object, and each button's back colour doubles as its on/off state.
 * Pressing Start validates every enabled step in turn. If camera import is on, a background thread
 * then queries the recorder over HTTP to find or create a password group, and only afterwards
 * marshals back to the UI thread to build the options and close the form with DialogResult.OK. The
 * caller reads the result through GetAutoConfigurationOptions once the dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ServiceModel.Discovery;
using System.ServiceModel;
using System.Text;

namespace DiscoveryTool
{
  public partial class AutoConfigurationSettingsForm : Form
  {
    #region Structures

    /// <summary>
    /// Result handed to the caller. Steps is always set, but each detail member is filled only when
    /// its step is enabled, so the members of disabled steps stay null.
    /// </summary>
    public class AutoConfigurationOptions
    {
      public AutoConfigurationSteps Steps { get; set; }
      public List<BulkNetworkConfigurationForm.NetworkConfigurationDetails> NetworkConfigurationDetails { get; set; }
      public List<AutoConfiguration.FwUpgradDetails> FwUpgradDetails { get; set; }
      public NewCredentails PasswordConfigurationDetails { get; set; }
      public VideoEdgeDetails VideoEdgeDetails { get; set; }
    }

    /// <summary>
    /// One flag per step, all set to true by the constructor and flipped by the matching toggle
    /// button. StartAutoConfiguration passes this same instance on through
    /// AutoConfigurationOptions.Steps.
    /// </summary>
    public class AutoConfigurationSteps
    {
      public bool IsNetworkConfigurationStepEnabled { get; set; }
      public bool IsFwUpgradeStepEnabled { get; set; }
      public bool IsPasswordConfigurationStepEnabled { get; set; }
      public bool IsHttpsConfigurationStepEnabled { get; set; }
      public bool IsVECameraImportStepEnabled { get; set; }
    }

    /// <summary>
    /// Current and new password as typed in the password group box. The confirmation field is
    /// checked during validation but is not carried over.
    /// </summary>
    public class NewCredentails
    {
      public string CurrentPassword { get; set; }
      public string NewPassword { get; set; }
    }

    /// <summary>
    /// Recorder connection values kept exactly as typed, including the port as text.
    /// SecurityGroupID is the group ID found or created by QueryTheVideoEdge, or "0" when no group
    /// was needed.
    /// </summary>
    public class VideoEdgeDetails
    {
      public string IpAddress { get; set; }
      public string Port { get; set; }
      public string Username { get; set; }
      public string Password { get; set; }
      public string SecurityGroupID { get; set; }
    }
    #endregion

    #region Private Properties

    /// <summary>
    /// Shared by every click handler and by the validation and query methods. Any change here is
    /// seen by the options object once it has been built.
    /// </summary>
    private AutoConfigurationSteps autoConfigurationSteps = new AutoConfigurationSteps();
    /// <summary>
    /// Rebuilt on each Start press by FwFileLookupCheck, which clears it first. It then holds one
    /// entry per device whose product code matched a manifest entry with a valid file path.
    /// </summary>
    private List<AutoConfiguration.FwUpgradDetails> fwUpgradeDetails = new List<AutoConfiguration.FwUpgradDetails>();
    /// <summary>
    /// Starts empty and is replaced by whatever the bulk network dialog returns. On later openings
    /// it is passed back in so that earlier edits can be reworked.
    /// </summary>
    List<BulkNetworkConfigurationForm.NetworkConfigurationDetails> networkConfigurationDetails = new List<BulkNetworkConfigurationForm.NetworkConfigurationDetails>();
    List<Device> deviceList = new List<Device>();
    /// <summary>
    /// Supplies the firmware manifest entries that FwValidationChecks searches.
    /// </summary>
    private DiscoveryToolForm.AutoConfigSettings configSettings;
    /// <summary>
    /// Stays null until StartAutoConfiguration succeeds, so GetAutoConfigurationOptions returns
    /// null if the form closes any other way.
    /// </summary>
    private AutoConfigurationSettingsForm.AutoConfigurationOptions acOptions;
    private DiscoveryToolForm parentDialog;

    // Local parameters
    Color btnEnabled_BackColor = SystemColors.ControlLight;
    /// <summary>
    /// IsButtonEnabled compares only the back colour, so btnEnabled_BackColor must stay different
    /// from btnDisabled_BackColor, or every toggle would read as enabled.
    /// </summary>
    Color btnEnabled_BorderColor = Color.DimGray;
    Color btnEnabled_ForeColor = SystemColors.ControlText;
    Color btnDisabled_BackColor = Color.Gainsboro;
    Color btnDisabled_BorderColor = Color.Silver;
    Color btnDisabled_ForeColor = SystemColors.AppWorkspace;

    // Security Groups
    private const string SECURITY_NONE_MESSAGE = "At least one of the selected devices uses different credentials. Please " +
                                                 "ensure that master credentials are specified/correct (Tools->Settings). If you choose to continue " +
                                                 "without updating the credentials any camera with unknown/incorrect credentials will fail the Auto Configuration.";
    /// <summary>
    /// Default group ID that is sent when no group is found or created. The worker thread
    /// overwrites it before StartAutoConfiguration reads it on the UI thread.
    /// </summary>
    private string securityGroupID = "0";
    /// <summary>
    /// QueryTheVideoEdge compares this exact text against each group name on the recorder, and
    /// GetXmlEnvelope sends it as the name when a new group is added.
    /// </summary>
    private const string SECURITY_GROUP_NAME = "RalraVia Security Group";
    private const string SECURITY_GROUP_DESCRIPTION = "Security group created by the RalraVia software";
    /// <summary>
    /// Set once a group with SECURITY_GROUP_NAME is found, and never cleared afterwards, so later
    /// Start presses skip the add call whenever no matching group turns up in that run.
    /// </summary>
    private bool isSecurityGroupAlreadyCreated = false;

    // Continue to https configuration 
    private const string UPDATE_SECURITY_GROUP_MESSAGE = "VideoEdge Camera Import and HTTPS Configuration has been selected. " +
                                                         "When the Auto Configuration is complete please login to VideoEdge and " +
                                                         "update the RalraVia Security Group to use HTTPS. Please see the " +
                                                         "'Updating security group to use HTTPS' section of the Quick Start Guide " +
                                                         "for more information.";

    // IP Address Validation
    private bool areIpAddressesChanged = false;

    // Password Validation
    private const string MESSAGE_UNSECURE_PASSWORD = "The new password must have a minimum length of 8 characters and include at least " +
                                                    "3 of the following; one uppercase letter, one lowercase letter, a numeric character " +
                                                    "and/or a special character.";
    /// <summary>
    /// Shown when the new password and the confirmation differ. No error border is drawn for this
    /// case.
    /// </summary>
    private const string MESSAGE_PASSWORDS_DID_NOT_MATCH = "The New Password and Confirm Password do not match";
    private const string MESSAGE_NEW_PASSWORD_HAS_TO_BE_DIFFERENT = "New password can't be the same as current password";
    private const string MESSAGE_CANNOT_BE_EMPTY = " cannot be blank";
    /// <summary>
    /// Shared by the three empty-field checks in the password group, which each highlight the first
    /// blank box before showing it.
    /// </summary>
    private const string MESSAGE_PASSWORD_CONFIGURATION_FIELDS_CANNOT_BE_EMPTY = "Password Configurations fields cannot be blank";

    // FW Validation
    private const string MESSAGE_PRODUCT_CODE_OR_FW_REFRENCE_IS_MISSING = "The product code and/or firmware file reference is missing for at least one of the selected devices. Do you wish to continue?";

    #endregion

    #region VEAPI Constants
    // VEAPI strings
    private const string VEAPI_PswdGroupList = "PswdGroupList";
    /// <summary>
    /// Method name for the per-group name query. GetXmlEnvelope attaches the group id to this call
    /// as its only parameter.
    /// </summary>
    private const string VEAPI_PswdGroupName = "PswdGroupName";
    /// <summary>
    /// Method name for creating a group. Its request carries the group name, the new password from
    /// the password step, and the description.
    /// </summary>
    private const string VEAPI_PswdGroupAdd = "PswdGroupAdd";
    /// <summary>
    /// Assigned to HttpWebRequest.Timeout, which is counted in milliseconds.
    /// </summary>
    private const int VEAPI_TIMEOUT = 3000;         //Timeout for sending VEAPI message

    // VEAPI Error messages
    private const string VEAPI_ERROR_MAXIUM_GROUP_NUMBER_REACHED = "maximum number of groups has been reached";
    /// <summary>
    /// Message shown to the user. The separate lower-case constant above is the text searched for
    /// in the raw response body.
    /// </summary>
    private const string VEAPI_MESSAGE_MAXIUM_GROUP_NUMBER_REACHED = "Maximum number of security groups has been reached.";
    #endregion

    #region Constructor and Form Load
    /// <summary>
    /// Every step starts enabled and styled as on, and both red error borders start hidden. Any
    /// exception is only traced, so a failure here can leave the form half set up.
    /// </summary>
    public AutoConfigurationSettingsForm(List<Device> selectedDevices, DiscoveryToolForm.AutoConfigSettings configSettings, DiscoveryToolForm parent)
    {

      try
      {
        // Must run first, because every control touched below is created here.
        InitializeComponent();
        this.FormBorderStyle = FormBorderStyle.FixedSingle;

        this.errorBorder_PasswordGroupBox.Visible = false;
        this.errorBorder_PasswordGroupBox.BackColor = Color.Red;
        this.errorBorder_VEGroupBox.Visible = false;
        this.errorBorder_VEGroupBox.BackColor = Color.Red;

        // Keeps the caller's list object itself, not a copy. Firmware lookups and the network
        // dialog read it directly.
        deviceList = selectedDevices;
        this.configSettings = configSettings;
        parentDialog = parent;

        // All steps to True Vals
        autoConfigurationSteps.IsNetworkConfigurationStepEnabled = true;
        autoConfigurationSteps.IsFwUpgradeStepEnabled = true;
        autoConfigurationSteps.IsPasswordConfigurationStepEnabled = true;
        autoConfigurationSteps.IsVECameraImportStepEnabled = true;
        autoConfigurationSteps.IsHttpsConfigurationStepEnabled = true;

        // The style must match the flags just set, because later clicks read the state back from
        // the button's colour.
        SetBtnStyle(true, btn_NetworkConfiguration);
        SetBtnStyle(true, btn_FwUpgrade);
        SetBtnStyle(true, btn_PasswordConfiguration);
        SetBtnStyle(true, btn_VECameraImport);
        SetBtnStyle(true, btn_HttpsConfiguration);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfiguration] Exception Error: " + ex.ToString());
      }
    }


    /// <summary>
    /// Toggles the network step. Turning it off also disables the Change IP Addresses button and
    /// its options group, so no IP changes can be made while the step is off.
    /// </summary>
    private void btn_NetworkConfiguration_Click(object sender, EventArgs e)
    {

      // The button's current colour decides which way the toggle goes. An enabled-looking button
      // gets switched off.
      if (IsButtonEnabled(btn_NetworkConfiguration))
      {
        autoConfigurationSteps.IsNetworkConfigurationStepEnabled = false;
        SetBtnStyle(false, btn_NetworkConfiguration);
        btn_ChangeIpAddress.Enabled = false;
        groupBox3_NetworkConfigOptions.Enabled = false;
      }
      else
      {
        autoConfigurationSteps.IsNetworkConfigurationStepEnabled = true;
        SetBtnStyle(true, btn_NetworkConfiguration);
        btn_ChangeIpAddress.Enabled = true;
        groupBox3_NetworkConfigOptions.Enabled = true;
      }
    }

    /// <summary>
    /// Toggles the firmware step. It has no input controls of its own to enable or disable.
    /// </summary>
    private void btn_FwUpgrade_Click(object sender, EventArgs e)
    {
      if (IsButtonEnabled(btn_FwUpgrade))
      {
        autoConfigurationSteps.IsFwUpgradeStepEnabled = false;
        SetBtnStyle(false, btn_FwUpgrade);
      }
      else
      {
        autoConfigurationSteps.IsFwUpgradeStepEnabled = true;
        SetBtnStyle(true, btn_FwUpgrade);
      }
    }

    /// <summary>
    /// Toggles the password step together with its input group. Turning it off also changes
    /// QueryTheVideoEdge, which then uses ID "0" instead of adding a group.
    /// </summary>
    private void btn_PasswordConfiguration_Click(object sender, EventArgs e)
    {
      if (IsButtonEnabled(btn_PasswordConfiguration))
      {
        autoConfigurationSteps.IsPasswordConfigurationStepEnabled = false;
        SetBtnStyle(false, btn_PasswordConfiguration);
        groupBox1_PasswordConfigOptions.Enabled = false;
      }
      else
      {
        autoConfigurationSteps.IsPasswordConfigurationStepEnabled = true;
        SetBtnStyle(true, btn_PasswordConfiguration);
        groupBox1_PasswordConfigOptions.Enabled = true;
      }
    }

    /// <summary>
    /// Toggles camera import and its recorder fields. When it is on, Start goes through the
    /// background recorder check before the options are built.
    /// </summary>
    private void btn_VECameraImport_Click(object sender, EventArgs e)
    {
      if (IsButtonEnabled(btn_VECameraImport))
      {
        autoConfigurationSteps.IsVECameraImportStepEnabled = false;
        SetBtnStyle(false, btn_VECameraImport);
        groupBox2_VECameraImportOptions.Enabled = false;
      }
      else
      {
        autoConfigurationSteps.IsVECameraImportStepEnabled = true;
        SetBtnStyle(true, btn_VECameraImport);
        groupBox2_VECameraImportOptions.Enabled = true;
      }
    }

    /// <summary>
    /// Toggles HTTPS. This step has no input of its own, but with camera import also on it triggers
    /// a confirmation prompt in StartAutoConfiguration.
    /// </summary>
    private void btn_HttpsConfiguration_Click(object sender, EventArgs e)
    {
      if (IsButtonEnabled(btn_HttpsConfiguration))
      {
        autoConfigurationSteps.IsHttpsConfigurationStepEnabled = false;
        SetBtnStyle(false, btn_HttpsConfiguration);
      }
      else
      {
        autoConfigurationSteps.IsHttpsConfigurationStepEnabled = true;
        SetBtnStyle(true, btn_HttpsConfiguration);
      }

    }

    /// <summary>
    /// Opens the bulk network dialog modally and keeps its results. A non-empty result is the only
    /// thing that lets the network step pass validation.
    /// </summary>
    private void btn_ChangeIpAddress_Click(object sender, EventArgs e)
    {
      try
      {
        BulkNetworkConfigurationForm networkForm;

        // Earlier results are passed back so the dialog can show them. On the first opening null
        // is passed instead.
        if (networkConfigurationDetails.Count > 0)
        {
          networkForm = new BulkNetworkConfigurationForm(deviceList, networkConfigurationDetails);
        }
        else
        {
          networkForm = new BulkNetworkConfigurationForm(deviceList, null);
        }
        
        networkForm.StartPosition = FormStartPosition.CenterParent;
        networkForm.ShowDialog(this);
        // Read after ShowDialog returns, so whatever the dialog ends with replaces the earlier
        // list, including an empty one.
        networkConfigurationDetails = networkForm.GetResults();
        if(networkConfigurationDetails.Count > 0)
        {
          // ValidateNetworkConfigurationInput refuses the network step unless this flag is true.
          areIpAddressesChanged = true;
        }
        else
        {
          areIpAddressesChanged = false;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfigurationSettingsForm:btn_ChangeIpAddress_Click] Exception Error: " + ex.ToString());
      }
    }

    /// <summary>
    /// Hides any red border from a previous attempt before validating, so only the current failure
    /// stays highlighted.
    /// </summary>
    private void btn_StartAutoConfiguration_Click(object sender, EventArgs e)
    {
      errorBorder_PasswordGroupBox.Visible = false;
      errorBorder_VEGroupBox.Visible = false;

      if (ValidateUsersInput())
      {
        if (autoConfigurationSteps.IsVECameraImportStepEnabled)
        {
          // With camera import on, the result arrives later. The worker thread calls
          // StartAutoConfiguration through Invoke only after the recorder check succeeds, so this
          // press does not close the form right away.
          ValidateVideoEdgeDetails();
        }
        else
        {
          StartAutoConfiguration();
        }
      }
    }

    private void btn_Close_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Runs the credential check on Shown, so the warning appears over the visible form rather than
    /// before it.
    /// </summary>
    private void AutoConfigurationSettingsForm_Shown(object sender, EventArgs e)
    {
      CheckForDevicesWithInvalidCredentials();
    }
    #endregion

    /// <summary>
    /// Returns null unless StartAutoConfiguration reached the point of building the options.
    /// </summary>
    public AutoConfigurationSettingsForm.AutoConfigurationOptions GetAutoConfigurationOptions()
    {
      return acOptions;
    }

    #region Utils
    /// <summary>
    /// Rejects three exact strings. Any other text passes whenever IPAddress.TryParse accepts it,
    /// and that includes IPv6 text.
    /// </summary>
    private bool IsIpAddressValid(string ipStr)
    {
      // CompareTo returns 0 only for an exact string match, so these checks do not apply to the
      // same address written in another form.
      if (ipStr.CompareTo("255.255.255.255") == 0)
      {
        return false;
      }

      if (ipStr.CompareTo("0.0.0.0") == 0)
      {
        return false;
      }

      if (ipStr.CompareTo("127.0.0.0") == 0)
      {
        return false;
      }

      IPAddress address;
      if (IPAddress.TryParse(ipStr, out address))
        return true;
      else
        return false;
    }

    /// <summary>
    /// Reports a toggle as on purely by comparing the back colour with btnEnabled_BackColor.
    /// SetBtnStyle is the only shown code that sets that colour.
    /// </summary>
    private bool IsButtonEnabled(Button button)
    {
      if (button.BackColor == btnEnabled_BackColor)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Both branches use the flat style with a one-pixel border and differ only in colours. The
    /// back colour set here is what IsButtonEnabled reads back.
    /// </summary>
    private void SetBtnStyle(bool isEnabled, Button button)
    {
      if (isEnabled)
      {
        button.BackColor = btnEnabled_BackColor;
        button.ForeColor = btnEnabled_ForeColor;
        button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        button.FlatAppearance.BorderColor = btnEnabled_BorderColor;
        button.FlatAppearance.BorderSize = 1;
      }
      else
      {
        button.BackColor = btnDisabled_BackColor;
        button.ForeColor = btnDisabled_ForeColor;
        button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        button.FlatAppearance.BorderColor = btnDisabled_BorderColor;
        button.FlatAppearance.BorderSize = 1;
      }
    }

    /// <summary>
    /// Always uses the question icon, whatever the buttons, and returns the user's choice.
    /// </summary>
    private DialogResult DisplayMessageBox(string title, string descrition, MessageBoxButtons messageBoxButtons)
    {
      string temp = title;
      return MessageBox.Show(descrition, temp, messageBoxButtons, MessageBoxIcon.Question);
    }
    #endregion

    #region Validate Input

    /// <summary>
    /// Runs the validator of each enabled step in a fixed order: network, firmware, password,
    /// camera import. It stops at the first failure, and each validator shows its own message.
    /// HTTPS needs no input and only counts as a selected step.
    /// </summary>
    private bool ValidateUsersInput()
    {
      try
      {
        bool isStepEnabled = false;

        if (autoConfigurationSteps.IsNetworkConfigurationStepEnabled)
        {
          if (!ValidateNetworkConfigurationInput())
          {
            return false;
          }
          else
          {
            isStepEnabled = true;
          }
        }

        // The firmware check also rebuilds fwUpgradeDetails as a side effect, so it has to run
        // before StartAutoConfiguration copies that list.
        if (autoConfigurationSteps.IsFwUpgradeStepEnabled)
        {
          if (!ValidateFirmwareManifestFile())
          {
            return false;
          }
          else
          {
            isStepEnabled = true;
          }
        }

        if (autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
        {
          if (!ValidatePasswordConfigurationInput())
          {
            return false;
          }
          else
          {
            isStepEnabled = true;
          }
        }

        if (autoConfigurationSteps.IsVECameraImportStepEnabled)
        {
          if (!ValidateVECameraImportInput())
          {
            return false;
          }
          else
          {
            isStepEnabled = true;
          }
        }

        if (autoConfigurationSteps.IsHttpsConfigurationStepEnabled)
        {
          isStepEnabled = true;
        }

        // Reached only when every validator passed, so this catches the case where all five steps
        // were turned off.
        if (!isStepEnabled)
        {
          DisplayMessageBox("Auto Configuration Settings", "At least one Auto Configuration Step has to be selected.",
                                                           MessageBoxButtons.OK);

          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any exception during validation counts as failed input, so the form stays open.
        Trace.WriteLine("[AutoConfiguration:StartHttpsConfiguration] Exception Error: " + ex.ToString());
        return false;
      }

    }

    /// <summary>
    /// Builds the options and sets DialogResult, which closes the modal form. When both HTTPS and
    /// camera import are enabled, it first asks the user to confirm, and Cancel leaves the form
    /// open with nothing built.
    /// </summary>
    private void StartAutoConfiguration()
    {
      try
      {
        bool shouldContinueWithHttpsSelection = true;
        if (autoConfigurationSteps.IsHttpsConfigurationStepEnabled &&
            autoConfigurationSteps.IsVECameraImportStepEnabled)
        {
          if (MessageBox.Show(UPDATE_SECURITY_GROUP_MESSAGE,
                              "Auto Configuration",
                              MessageBoxButtons.OKCancel) != DialogResult.OK)
          {
            shouldContinueWithHttpsSelection = false;
          }
        }

        if (shouldContinueWithHttpsSelection)
        {
          // A fresh options object is made on each successful run. Steps and the two lists refer
          // to the same objects this form holds, not copies.
          acOptions = new AutoConfigurationOptions();
          acOptions.Steps = autoConfigurationSteps;

          if (autoConfigurationSteps.IsNetworkConfigurationStepEnabled)
          {
            acOptions.NetworkConfigurationDetails = networkConfigurationDetails;
          }

          if (autoConfigurationSteps.IsFwUpgradeStepEnabled)
          {
            acOptions.FwUpgradDetails = fwUpgradeDetails;
          }

          if (autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
          {
            NewCredentails passwordUpdate = new NewCredentails();
            passwordUpdate.CurrentPassword = txtBox_Gb1_CurrentPassword.Text;
            // The current and new passwords are read from the text boxes at this moment. The
            // confirmation box is not used beyond validation.
            passwordUpdate.NewPassword = txtBox_Gb1_NewPassword.Text;

            acOptions.PasswordConfigurationDetails = passwordUpdate;
          }
          

          if (autoConfigurationSteps.IsVECameraImportStepEnabled)
          {
            VideoEdgeDetails videoEdgeDetails = new VideoEdgeDetails();
            videoEdgeDetails.IpAddress = txtBox_Gb2_IpAddress.Text;
            videoEdgeDetails.Port = txtBox_Gb2_Port.Text;
            videoEdgeDetails.Username = txtBox_Gb2_Username.Text;
            videoEdgeDetails.Password = txtBox_Gb2_Password.Text;
            // By this point QueryTheVideoEdge has set securityGroupID, because this method runs
            // through Invoke only after its calls finish.
            videoEdgeDetails.SecurityGroupID = securityGroupID;
            acOptions.VideoEdgeDetails = videoEdgeDetails;
          }

          // Setting DialogResult on a form shown with ShowDialog closes it and returns OK to the
          // caller.
          this.DialogResult = DialogResult.OK;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfigurationSettingsForm:StartAutoConfiguration] Exception Error: " + ex.ToString());
      }
    }

    /// <summary>
    /// Moves the red border for group box 1 (password) or any other ID (camera import) so it frames
    /// the failing control. Example: a control at (100, 50) sized 120 by 20 gives y = 50 - 17 = 33
    /// and x = 100 - 5 + 1 = 96, so the border is 121 by 21 at (96, 33).
    /// </summary>
    private void SetErrorBorder(System.Windows.Forms.Control control, int groupBoxID)
    {
      // set correct width and height
      int width = control.Width;
      int height = control.Height;
      int y = control.Location.Y;
      int x = control.Location.X;
      // The offset depends on the control's height, so taller controls move the border further up.
      y = y - (height - 3);
      x = x - 5;

      if (groupBoxID == 1)
      {
        x = x + 1;

        this.errorBorder_PasswordGroupBox.Visible = true;
        this.errorBorder_PasswordGroupBox.Width = width + 1;
        this.errorBorder_PasswordGroupBox.Height = height + 1;
        this.errorBorder_PasswordGroupBox.Location = new System.Drawing.Point(x, y);
        this.errorBorder_PasswordGroupBox.BorderColor = Color.Red;
      }
      else
      {
        x = x + 1;

        this.errorBorder_VEGroupBox.Visible = true;
        this.errorBorder_VEGroupBox.Width = width + 1;
        this.errorBorder_VEGroupBox.Height = height + 1;
        this.errorBorder_VEGroupBox.Location = new System.Drawing.Point(x, y);
        this.errorBorder_VEGroupBox.BorderColor = Color.Red;
      }
    }

    /// <summary>
    /// Looks for the first selected device whose SecurityType is None or whose numeric value is 0,
    /// and shows a single warning no matter how many devices match. Nothing is blocked, so the user
    /// can still continue.
    /// </summary>
    private void CheckForDevicesWithInvalidCredentials()
    {
      try
      {
        {
          bool containsValueOfNone = false;

          foreach (var device in deviceList)
          {
            if ((device.SecurityType == SecurityType.None) ||
                  ((int)(device.SecurityType) == 0))
            {
              containsValueOfNone = true;
              break;
            }
          }

          if (containsValueOfNone)
          {
            MessageBox.Show(SECURITY_NONE_MESSAGE,
                        "Auto Configuration",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
          }
        }



      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfigurationSettingsForm:CheckForDevicesWithInvalidCredentials] Exception Error: " + ex.ToString());
      }
    }

    #region ValidateNetworkConfigurationInput
    /// <summary>
    /// Passes only after the network dialog has returned at least one entry. It does not check the
    /// entries themselves.
    /// </summary>
    private bool ValidateNetworkConfigurationInput()
    {
      if (!areIpAddressesChanged)
      {
        DisplayMessageBox("Auto Configuration Settings", "No changes were applied to camera IP Addresses. Please click on the Change IP Addresses button to modifiy IP Addresses.",
                                                         MessageBoxButtons.OK);
        return false;
      }

      return true;
    }
    #endregion

    #region ValidateFirmwareManifestFile
    /// <summary>
    /// When any device lacks a product code match or a usable firmware file, it asks Yes/No. Yes
    /// continues, and those devices are simply left out of fwUpgradeDetails. No, or any other
    /// answer, stops validation.
    /// </summary>
    private bool ValidateFirmwareManifestFile()
    {
      bool result;
      List<string> missingProductCodes = new List<string>();
      missingProductCodes = FwFileLookupCheck();

      if (missingProductCodes.Count > 0)
      {

        DialogResult messageBoxResult = DisplayMessageBox("Bulk Firmware Upgrade - Insufficient Information",
                                                        MESSAGE_PRODUCT_CODE_OR_FW_REFRENCE_IS_MISSING,
                                                        MessageBoxButtons.YesNo);
        switch (messageBoxResult)
        {
          case DialogResult.Yes:
            result = true;
            break;

          case DialogResult.No:
          default:
            result = false;
            break;
        }
      }
      else
      {
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Clears fwUpgradeDetails first so repeated Start presses don't pile up entries. It then
    /// returns the HardwareID of each device that failed either check, so devices sharing an ID
    /// each add one entry.
    /// </summary>
    private List<string> FwFileLookupCheck()
    {
      bool isProductCodeFound = false;
      bool isFwFileFound      = false;

      // Build a list of missing productCodes
      List<string> missingProductCodes = new List<string>();
      fwUpgradeDetails.Clear();

      // Validate all the product codes
      foreach (var device in deviceList)
      {
        FwValidationChecks(device.UrnUuid, device.HardwareID, out isProductCodeFound, out isFwFileFound);
        if (!isProductCodeFound || !isFwFileFound)
        {
          missingProductCodes.Add(device.HardwareID);
        }
      }

      return missingProductCodes;
    }

    /// <summary>
    /// Searches the manifest entries for the device's HardwareID. The inner break stops at the
    /// first matching code in an entry, but the outer loop keeps going while the file is still not
    /// valid. Example: entry A lists the code with an invalid path, giving found true and file
    /// false; entry B lists it with a valid path, so file becomes true and the device is added; the
    /// next pass breaks.
    /// </summary>
    private void FwValidationChecks(string urnUuid, string hardwareID, out bool isProductCodeFound, out bool isFwFileFound)
    {
      // Both outputs are assigned before the try so they hold false even if the manifest walk
      // throws.
      isProductCodeFound = false;
      isFwFileFound      = false;

      try
      {
        // Navigate the local list that stores firmware manifest data (List<FirmwareManifest>)
        foreach (DiscoveryToolForm.FirmwareManifest dfm in configSettings.FirmwareManifest)
        {

          // If found then we can break
          if (isProductCodeFound && isFwFileFound)
          {
            break;
          }

          // Navigate the productCodes list within each firmwareManifest
          foreach (String productCode in dfm.ProductCodes)
          {
            if (productCode == hardwareID)
            {
              isProductCodeFound = true;
              // Taken from the matching entry, so a later entry that also lists this code can
              // overwrite it.
              isFwFileFound = dfm.IsFilePathValid;

              if (isProductCodeFound && isFwFileFound)
              {
                // Build the list of camera objects (which will be upgraded later)
                fwUpgradeDetails.Add(new AutoConfiguration.FwUpgradDetails(urnUuid, dfm.FirmwareLocation));
              }
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfiguration:FwValidationChecks] Exception Error: " + ex.ToString());
      }
    }
    #endregion

    #region ValidatePasswordConfigurationInput
    /// <summary>
    /// Checks, in this order: no field is empty, new equals confirm, new differs from current, and
    /// complexity. The empty-field checks highlight the first blank box; the later checks only show
    /// a message.
    /// </summary>
    private bool ValidatePasswordConfigurationInput()
    {
      // Make sure all fields are filled
      if (txtBox_Gb1_CurrentPassword.Text == "")
      {
        SetErrorBorder(txtBox_Gb1_CurrentPassword, 1);
        MessageBox.Show(MESSAGE_PASSWORD_CONFIGURATION_FIELDS_CANNOT_BE_EMPTY);
        return false;
      }

      if (txtBox_Gb1_NewPassword.Text == "")
      {
        SetErrorBorder(txtBox_Gb1_NewPassword, 1);
        MessageBox.Show(MESSAGE_PASSWORD_CONFIGURATION_FIELDS_CANNOT_BE_EMPTY);
        return false;
      }

      if (txtBox_Gb1_ConfirmNewPassword.Text == "")
      {
        SetErrorBorder(txtBox_Gb1_ConfirmNewPassword, 1);
        MessageBox.Show(MESSAGE_PASSWORD_CONFIGURATION_FIELDS_CANNOT_BE_EMPTY);
        return false;
      }

      // New and confirm must match
      if (txtBox_Gb1_NewPassword.Text != txtBox_Gb1_ConfirmNewPassword.Text)
      {
        MessageBox.Show(MESSAGE_PASSWORDS_DID_NOT_MATCH);
        return false;
      }

      // New password is same as current password
      if (txtBox_Gb1_CurrentPassword.Text == txtBox_Gb1_NewPassword.Text)
      {
        MessageBox.Show(MESSAGE_NEW_PASSWORD_HAS_TO_BE_DIFFERENT);
        return false;
      }

      // New password doesn't meet password complexity requirements
      return PasswordValidation(txtBox_Gb1_NewPassword.Text);
    }
    
    /// <summary>
    /// Shows the complexity message with its resource title and moves focus back to the
    /// new-password box, so the user can retype it straight away.
    /// </summary>
    private bool PasswordValidation(string adminPassword)
    {
      bool isValidPassword = false;

      if (IsEnhancedPasswordCriteriaMet(adminPassword))
      {
          isValidPassword = true;
      }
      else
      {
        MessageBox.Show(MESSAGE_UNSECURE_PASSWORD, 
                        DiscoveryTool.Properties.Resources.MESSAGE_ENHANCED_SECURITY_UNSECURE_PASSWORD_TITLE, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
        txtBox_Gb1_NewPassword.Focus();
        isValidPassword = false;
      }

      return isValidPassword;
    }


    //
    // Password Validation functions
    //
    #region Password Validation functions

    // Weak password validation
    // Password should be minimum 8 characters long and contain 3 out of below combinations
    // Password characters: a-z, A-Z, 0-9 and @%+\/'!#$^?:,(){}[]~-_`
    private bool IsEnhancedPasswordCriteriaMet(string proposedPassword)
    {
      // Length of at least 8, then one point each for an uppercase letter, a lowercase letter, a
      // digit and a character from the punctuation class; three points pass. Example: "abcdefg1"
      // scores 2 and fails, while "Abcdefg1" scores 3 and passes.
      int criterionMetCount = 0;
      string passwordMatchUpper = "[A-Z]+";
      string passwordMatchLower = "[a-z]+";
      string passwordMatchDigit = "[0-9]+";
      // Covers @ % + \ / ' ! # $ ^ ? : , ( ) { } [ ] ~ - _ and the backtick. Characters outside
      // these sets, such as a space or a full stop, count toward length but earn no point.
      string passwordMatchPuncuationd = "([@%+\\\\/'!#$^?:,(){}[\\]~\\-_`])+";
      
      // Enough Length?
      if (proposedPassword.Length < 8)
      {
        return false;
      }

      // Contains Upper?
      Regex regexPasswordUpper = new Regex(passwordMatchUpper);
      // IsMatch is not anchored, so a single matching character anywhere in the password is
      // enough. The + in each pattern does not change the result.
      if (regexPasswordUpper.IsMatch(proposedPassword))
      {
        criterionMetCount += 1;
      }

      // Contains Lower?
      Regex regexPasswordLower = new Regex(passwordMatchLower);
      if (regexPasswordLower.IsMatch(proposedPassword))
      {
        criterionMetCount += 1;
      }

      // Contains Digit?
      Regex regexPasswordDigit = new Regex(passwordMatchDigit);
      if (regexPasswordDigit.IsMatch(proposedPassword))
      {
        criterionMetCount += 1;
      }

      // Contains Puncuation?
      Regex regexPasswordPuncuation = new Regex(passwordMatchPuncuationd);
      if (regexPasswordPuncuation.IsMatch(proposedPassword))
      {
        criterionMetCount += 1;
      }

      return criterionMetCount >= 3
             ? true
             : false;
    }

    #endregion

    #endregion

    #region ValidateVECameraImportInput
    /// <summary>
    /// Checks the recorder fields in order: IP, port, username, password. It stops at the first
    /// failure, highlights that box in group box 2 and shows a message.
    /// </summary>
    private bool ValidateVECameraImportInput()
    {
      // Validate ip address
      if (!IsIpAddressValid(txtBox_Gb2_IpAddress.Text))
      {
        SetErrorBorder(txtBox_Gb2_IpAddress, 2);
        MessageBox.Show("Invalid IP Address", "Error");
        return false;
      }

      // Validate port number
      try
      {
        int portNumber;
        // Accepts any text Int32.TryParse accepts. The value itself is discarded, and the text is
        // passed on unchanged.
        if (!Int32.TryParse(txtBox_Gb2_Port.Text, out portNumber))
        {
          SetErrorBorder(txtBox_Gb2_Port, 2);
          MessageBox.Show("Invalid Port Number", "Error");
          return false;
        }

      }
      catch (Exception)
      {
        MessageBox.Show("Invalid Port Number", "Error");
        return false;
      }

      // Validate username
      if (txtBox_Gb2_Username.Text == "")
      {
        SetErrorBorder(txtBox_Gb2_Username, 2);
        // Builds the message from the label's text with its last character dropped, followed by
        // MESSAGE_CANNOT_BE_EMPTY.
        MessageBox.Show(label_Username.Text.Substring(0, label_Username.Text.Length - 1) + MESSAGE_CANNOT_BE_EMPTY);
        return false;
      }

      // Validate password
      if (txtBox_Gb2_Password.Text == "")
      {
        SetErrorBorder(txtBox_Gb2_Password, 2);
        MessageBox.Show(label_Password.Text.Substring(0, label_Password.Text.Length - 1) + MESSAGE_CANNOT_BE_EMPTY);
        return false;
      }

      return true;
    }
    #endregion

    #region VideoEdgeCameraCheckUp

    /// <summary>
    /// Starts the recorder check on a new thread so the form stays responsive during HTTP calls
    /// that can each wait up to VEAPI_TIMEOUT.
    /// </summary>
    private void ValidateVideoEdgeDetails()
    {
      try
      {
        // Check ip address and port is reachable
        // Check credentials
        // The entries are read here on the UI thread; only the VideoEdge calls run on the worker thread.
        string veIpAddress = txtBox_Gb2_IpAddress.Text;
        string vePort = txtBox_Gb2_Port.Text;
        string veUsername = txtBox_Gb2_Username.Text;
        string vePassword = txtBox_Gb2_Password.Text;

        Thread getPswdGroupList = new Thread(() => QueryTheVideoEdge(veIpAddress, vePort, veUsername, vePassword));

        // Being a background thread, it does not keep the process alive if the application exits
        // while a request is pending.
        getPswdGroupList.IsBackground = true;
        getPswdGroupList.Start();
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[VideoEdgeCameraImportForm:CheckCredentials] Exception Error: " + ex.ToString());
      }
    }

    /// <summary>
    /// Lists the recorder's password group IDs, then asks for each one's name until one equals
    /// SECURITY_GROUP_NAME. If none does, it adds the group when the password step is on, or uses
    /// ID "0" otherwise. Every UI effect goes through Invoke because this runs on the worker
    /// thread.
    /// </summary>
    private void QueryTheVideoEdge(string veIpAddress, string vePort, string veUsername, string vePassword)
    {
      try
      {
        List<string> values = new List<string>();
        List<string> returnedValues = new List<string>();
        bool isSuccess      = false;
        bool is401Error     = false;
        bool isMaxGroupError = false;

        // A failure of this first call decides between the credential message and the
        // unreachable-host message below.
        isSuccess = SendVeApiCall(VEAPI_PswdGroupList, veIpAddress, vePort, 
                                  veUsername, vePassword, 
                                  out is401Error, out isMaxGroupError, out values);

        returnedValues = values;
        
        if (isSuccess)
        {
          foreach (string id in returnedValues)
          {
            // Onto the next call
            isSuccess = SendVeApiCall(VEAPI_PswdGroupName, veIpAddress, vePort, 
                                      veUsername, vePassword, 
                                      out is401Error, out isMaxGroupError, out values, id);

            if (isSuccess)
            {
              // The name query is expected to return the group name as its first value.
              if (values.ElementAt(0) == SECURITY_GROUP_NAME)
              {
                securityGroupID = id; 
                isSecurityGroupAlreadyCreated = true;
                // Stops at the first matching group, so its ID is used even if the name appears
                // more than once.
                break;
              }
            }
          }

          if(!isSecurityGroupAlreadyCreated)
          {
            if (autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
            {
              // It doesn't exist so lets create it
              isSuccess = SendVeApiCall(VEAPI_PswdGroupAdd, veIpAddress, vePort,
                                        veUsername, vePassword,
                                        out is401Error, out isMaxGroupError, out values, "");
              if (isSuccess)
              {
                // The add call is expected to return the new group's ID as its first value.
                securityGroupID = values.ElementAt(0).ToString();
              }
            }
            else
            {
              // Without the password step there is no new password to give a group, so the run
              // goes ahead with the default ID.
              isSuccess = true;
              securityGroupID = "0"; // Default
            }
          }

          if(isSuccess)
          {
            // StartAutoConfiguration touches controls and sets DialogResult, so it must run on the
            // UI thread.
            this.Invoke((MethodInvoker)StartAutoConfiguration);
          }
          else if (isMaxGroupError)
          {
            this.Invoke((MethodInvoker)(() => MessageBox.Show(VEAPI_MESSAGE_MAXIUM_GROUP_NUMBER_REACHED,
                            "Auto Configuration",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error)));
          }
          else
          {
            this.Invoke((MethodInvoker)(() => MessageBox.Show("Something went wrong please try again.",
                            "Auto Configuration",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error)));
          }
        }
        else
        {
          // is401Error is set by SendVeApiCall when the exception message contains "401". Every
          // other failure of the list call is reported as an unreachable host.
          if (is401Error)
          {
            this.Invoke((MethodInvoker)(() => MessageBox.Show("Incorrect Credentials. Please ensure that the entered credentials are correct and try again.",
                            "Auto Configuration",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error)));
          }
          else
          {
            this.Invoke((MethodInvoker)(() => MessageBox.Show("Destination host unreachable. Please check the IP address and port number and try again.",
                            "Auto Configuration",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error)));
          }
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[VideoEdgeCameraImportForm:QueryTheVideoEdge] Exception Error: " + ex.ToString());
      }
    }

    /// <summary>
    /// Picks the parameters for each method. The list call has none, the name query takes the id,
    /// and the add call takes the group name, the new password from the password step and the
    /// description. The id argument is used only for the name query.
    /// </summary>
    private string GetXmlEnvelope(string veAPIMethod, string id = "")
    {
      AutoConfiguration.CreateXmlEnvelope createXMLEnvelope = null;
      
      if (veAPIMethod == VEAPI_PswdGroupList)
      {
        createXMLEnvelope = new AutoConfiguration.CreateXmlEnvelope(VEAPI_PswdGroupList);
      }
      else if (veAPIMethod == VEAPI_PswdGroupName)
      {
        createXMLEnvelope = new AutoConfiguration.CreateXmlEnvelope(VEAPI_PswdGroupName);
        createXMLEnvelope.AddParameter(new AutoConfiguration.veAPiParameter("id", id));
      }
      else if (veAPIMethod == VEAPI_PswdGroupAdd)
      {
        createXMLEnvelope = new AutoConfiguration.CreateXmlEnvelope(VEAPI_PswdGroupAdd);
        createXMLEnvelope.AddParameter(new AutoConfiguration.veAPiParameter("name", SECURITY_GROUP_NAME));
        createXMLEnvelope.AddParameter(new AutoConfiguration.veAPiParameter("pswd", txtBox_Gb1_NewPassword.Text.ToString()));
        createXMLEnvelope.AddParameter(new AutoConfiguration.veAPiParameter("descr", SECURITY_GROUP_DESCRIPTION));
      }

      string returnStr = createXMLEnvelope.GetXmlEnvelope();

      return returnStr;
    }

    /// <summary>
    /// Sends one method as an HTTP PUT with Basic authentication to /cgi/recorder/ on the given
    /// address and port, then parses the response's value elements into values. Any exception marks
    /// failure, and a max-group message in the body sets isMaxGroupError.
    /// </summary>
    public bool SendVeApiCall(string veAPIMethod, 
                              string nvrIpAddress, 
                              string port, 
                              string username, 
                              string password, 
                              out bool is401Error, 
                              out bool isMaxGroupError, 
                              out List<string> values, 
                              string id = "")
    {
      bool isSuccess = true;
      string responseStr = "";
      // The out flags and values are set before the try so every return path leaves them defined.
      is401Error = false;
      isMaxGroupError = false;
      values = null;
      List<string> recordings = new List<string>();

      try
      {
        // Construct URI and HTTPWebRequest
        HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(@"http://" + nvrIpAddress + ":" + port + "/cgi/recorder/");

        // Append username and password
        string userPass = username + ":" + password;
        // Basic authentication sends "username:password" encoded in Base64. ASCII encoding is
        // used, so non-ASCII characters are not carried through as typed.
        string encodedString = Convert.ToBase64String(Encoding.ASCII.GetBytes(userPass));

        // Add appropriate parameters to httpWebRequest object
        objHttpWebRequest.Method = "PUT";
        objHttpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + encodedString);
        objHttpWebRequest.Timeout = VEAPI_TIMEOUT;

        // Construct XML body
        // Some calls require further params to be added
        string xmlEnvelope = GetXmlEnvelope(veAPIMethod, id);
        // The body is encoded as UTF-8 and written in full before GetResponse is called.
        byte[] formItems = Encoding.UTF8.GetBytes(xmlEnvelope);

        // Add Xml body to request stream
        using (Stream outputStream = objHttpWebRequest.GetRequestStream())
        {
          outputStream.Write(formItems, 0, formItems.Length);
        }

        // Retrieve request info and headers
        HttpWebResponse httpWebResponse = (HttpWebResponse)objHttpWebRequest.GetResponse();

        // Read the response
        if (httpWebResponse != null)
        {
          using (Stream responseStream = httpWebResponse.GetResponseStream())
          {
            if (responseStream.CanRead)
            {
              StreamReader readStream = new StreamReader(responseStream, Encoding.UTF8);

              // Place the camera responses in a string
              responseStr = readStream.ReadToEnd();
              recordings = GetData(responseStr);

              values = recordings;

              if (values == null)
              {
                isSuccess = false;
              }
              else
              {
                // The max-group case is detected by searching the raw response text, not the
                // parsed values.
                if (responseStr.Contains(VEAPI_ERROR_MAXIUM_GROUP_NUMBER_REACHED))
                {
                  isSuccess = false;
                  isMaxGroupError = true;
                }
              }

              readStream.Close();
            }
          }

          httpWebResponse.Close();
        }
      }
      catch (Exception ex)
      {
        // GetResponse throws a WebException for error status codes, so a 401 reply shows up here,
        // detected by searching the exception message.
        if (ex.Message.ToString().Contains("401"))
        {
          is401Error = true;
        }
        Trace.WriteLine("[VideoEdgeCameraImportForm:CreateWebRequest] Exception Error:" + ex.ToString());
        isSuccess = false;
      }

      return isSuccess;
    }

    /// <summary>
    /// Cuts the response at the first "&lt;property", loads the rest, and collects the text of each
    /// "value" child of the root property element, in document order. If there is no
    /// "&lt;property", Substring throws, and the catch returns the empty list.
    /// </summary>
    private List<string> GetData(string xml)
    {
      List<string> returnStr = new List<string>();

      try
      {
        xml = xml.Substring(xml.IndexOf("<property"));

        XmlDocument recordingsXMLDoc = new XmlDocument();
        // With XmlResolver set to null, LoadXml fetches no external resources while parsing.
        recordingsXMLDoc.XmlResolver = null;
        recordingsXMLDoc.LoadXml(xml);

        XmlNodeList nodePSMGroups = recordingsXMLDoc.SelectNodes("/property");

        foreach (XmlNode node in nodePSMGroups)
        {
          XmlNodeList valueNode = node.SelectNodes("value");
          foreach (XmlNode veValue in valueNode)
          {
            returnStr.Add(veValue.InnerText.ToString());
          }
        }

        return returnStr;
      }
      catch (Exception ex)
      {
        Trace.WriteLine("[AutoConfiguration:GetUsefulData] Exception Error:" + ex.ToString());
        // Values are collected only after loading succeeds, so a parse failure returns an empty
        // list.
        return returnStr;
      }
    }
    #endregion

    #endregion

  }
}
