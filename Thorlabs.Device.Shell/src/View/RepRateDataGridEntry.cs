namespace Thorlabs.Device.Shell.View
{
    /// <summary>
    /// This is a data container for one entry corresponding to a repetition rate.
    /// The data shown here must be the sort of information one can query the laser for
    /// given the repetition rate divisor (integer).
    /// It is used to populate a data gríd showing the information that the user may 
    /// need to associate with a particular repetition rate divisor.
    /// The user still needs to enter the home-measured values in the 'Home Measured Power' 
    /// column of the datagrid on the user interface.
    /// </summary>
    public class RepRateDataGridEntry
    {
        public int RepRateDivisor { get; set; } = 0;
        public int DispersionCount { get; set; } = 0;
        public float RepetitionRate { get; set; } = 0.0F;
        public float PowerDiodeCurrent { get; set; } = 0.0F;

        public RepRateDataGridEntry(int div)
        { 
            RepRateDivisor = div;
        } 
    }
}
