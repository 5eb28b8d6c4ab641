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
        private bool ControlsInitialized = false;
        private Model.OPAModel Parent = null;

        public MotionControl(Model.OPAModel parent)
        {
            var args = new RoutedEventArgs();

            InitializeComponent();

            Parent = parent;

            PointingRefreshButton_Click(this, args);
            BypassRefreshButton_Click(this, args);
            TimeOverlapRefreshButton_Click(this, args);

            TimeOverlapNumeric.Value = Parent.TimeOverlapPosition;

            PointingXNumeric.Value = Parent.PiezoXPosition;
            PointingYNumeric.Value = Parent.PiezoYPosition;

            BypassNumeric.Value = Parent.BypassMotorPosition;

            ControlsInitialized = true;
        }

        private void OnTimeOverlapChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }
            
            Parent.SetTimeOverlap(e.NewValue.GetValueOrDefault());
        }

        private void PointingXNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.SetPointingXY(e.NewValue.GetValueOrDefault(),PointingYNumeric.Value.GetValueOrDefault());
        }

        private void PointingYNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.SetPointingXY(PointingXNumeric.Value.GetValueOrDefault(), e.NewValue.GetValueOrDefault());
        }

        private void BypassNumeric_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }
            Parent.SetBypassMotorBlocking(e.NewValue.GetValueOrDefault());
        }

        private void PointingSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.SavePointingXY(PointingXNumeric.Value.GetValueOrDefault(), PointingYNumeric.Value.GetValueOrDefault());
        }

        private void BypassSaveOPAButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.SaveOPABypassPosition(BypassNumeric.Value.GetValueOrDefault());
        }

        private void BypassSaveHPButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.SaveHPBypassPosition(BypassNumeric.Value.GetValueOrDefault());
        }

        private void TimeOverlapRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                TimeOverlapNumeric.Value = Parent.TimeOverlapPosition;
            }));
        }

        private void PointingRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                PointingXNumeric.Value = Parent.PiezoXPosition;
                PointingYNumeric.Value = Parent.PiezoYPosition;
            }));
        }

        private void BypassRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                BypassNumeric.Value = Parent.BypassMotorPosition;
            }));
        }

        private void TimeOverlapWriteReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Parent == null) || (ControlsInitialized == false))
            {
                return;
            }

            Parent.TimeOverlapWriteReference();
        }
    }
}
