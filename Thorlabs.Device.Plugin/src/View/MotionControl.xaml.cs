/*
 * Window that shows and adjusts three motion settings of the device model it is given: time
 * overlap, the X/Y pointing pair and the bypass motor position. The constructor fills each numeric
 * control from the model's current properties, and the change handlers send edited values straight
 * back to the model. Refresh buttons re-read the model into the controls on the UI thread, and
 * save buttons pass the displayed values to the model's save methods. Every handler first checks
 * that a model is present and that construction has finished.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    /// MotionControl
    /// </summary>
    public partial class MotionControl : Window
    {
        /// <summary>
        /// Stays false until the constructor has filled every control; all handlers return early
        /// while it is false.
        /// </summary>
        private bool ControlsInitialized = false;
        private Model.OPAModel DeviceModel = null;

        public MotionControl(Model.OPAModel deviceModel)
        {
            var args = new RoutedEventArgs();

            InitializeComponent();

            DeviceModel = deviceModel;

            PointingRefreshButton_Click(this, args);
            BypassRefreshButton_Click(this, args);
            TimeOverlapRefreshButton_Click(this, args);

            // Assigning Value here can raise the ValueChanged handlers, but they ignore it because
            // ControlsInitialized is still false, so loading the window writes nothing back to the
            // model.
            TimeOverlapNumeric.Value = DeviceModel.TimeOverlapPosition;

            PointingXNumeric.Value = DeviceModel.PiezoXPosition;
            PointingYNumeric.Value = DeviceModel.PiezoYPosition;

            BypassNumeric.Value = DeviceModel.BypassMotorPosition;

            // Set last so that only later user edits reach the device model.
            ControlsInitialized = true;
        }

        private void OnTimeOverlapChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }
            
            // A null new value becomes 0 through GetValueOrDefault and is still sent.
            DeviceModel.SetTimeOverlap(e.NewValue.GetValueOrDefault());
        }

        private void PointingXNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            // The model takes X and Y together, so the untouched Y is read from its control; X
            // changed to 12 with Y showing 5 sends (12, 5).
            DeviceModel.SetPointingXY(e.NewValue.GetValueOrDefault(),PointingYNumeric.Value.GetValueOrDefault());
        }

        private void PointingYNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            DeviceModel.SetPointingXY(PointingXNumeric.Value.GetValueOrDefault(), e.NewValue.GetValueOrDefault());
        }

        private void BypassNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }
            DeviceModel.SetBypassMotorBlocking(e.NewValue.GetValueOrDefault());
        }

        private void PointingSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            DeviceModel.SavePointingXY(PointingXNumeric.Value.GetValueOrDefault(), PointingYNumeric.Value.GetValueOrDefault());
        }

        private void BypassSaveOPAButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            // The OPA and HP save buttons store the same BypassNumeric value through different
            // model methods.
            DeviceModel.SaveOPABypassPosition(BypassNumeric.Value.GetValueOrDefault());
        }

        private void BypassSaveHPButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            DeviceModel.SaveHPBypassPosition(BypassNumeric.Value.GetValueOrDefault());
        }

        private void TimeOverlapRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            // Dispatcher.Invoke runs the assignment on the window's thread and waits for it; since
            // ControlsInitialized is true by now, a changed Value raises the change handler, which
            // passes the value just read back to the model's setter.
            Dispatcher.Invoke(new Action(() =>
            {
                TimeOverlapNumeric.Value = DeviceModel.TimeOverlapPosition;
            }));
        }

        private void PointingRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                PointingXNumeric.Value = DeviceModel.PiezoXPosition;
                PointingYNumeric.Value = DeviceModel.PiezoYPosition;
            }));
        }

        private void BypassRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                BypassNumeric.Value = DeviceModel.BypassMotorPosition;
            }));
        }

        private void TimeOverlapWriteReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceModel == null) || (ControlsInitialized == false))
            {
                return;
            }

            DeviceModel.TimeOverlapWriteReference();
        }
    }
}
