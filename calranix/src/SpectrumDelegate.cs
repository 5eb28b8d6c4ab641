/*
 * Declares a global-namespace callback taking string fname and OxyPlot DataPoint list.
 */
using System.Collections.Generic;

using System.Windows;

using OxyPlot;
using OxyPlot.Series;

public delegate void SpectrumDelegate(string fname, List<OxyPlot.DataPoint> xy);
