using System;
using System.Collections.Generic;
using System.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// Processor to add shift data to a datatable
    /// </summary>
    public class ShiftRowProcessor : IRowProcessor
    {
        private readonly List<Shift> m_Shifts;
        private int m_TimestampColumnIndex;
        private int m_ShiftNameColumnIndex;
        private int m_ShiftStartColumnIndex;

        /// <summary>
        /// Creates a new instance of the ShiftRowProcessor object.
        /// </summary>
        /// <param name="shifts">All shifts.</param>
        public ShiftRowProcessor(Shift[] shifts)
            : this(shifts, -1, -1, -1)
        {
        }

        /// <summary>
        /// Creates a new instance of the ShiftRowProcessor object.
        /// </summary>
        /// <param name="shifts">All shifts.</param>
        /// <param name="timestampColumnIndex">Index of timestamp column in table to process.</param>
        /// <param name="shiftNameColumnIndex">Index of shift name column in table to process.</param>
        /// <param name="shiftStartColumnIndex">Index of shift start time column in table to process.</param>
        public ShiftRowProcessor(Shift[] shifts, int timestampColumnIndex, int shiftNameColumnIndex, int shiftStartColumnIndex)
        {
            // Validation runs before the copy, so a null or empty array throws and no instance is
            // created.
            ValidateShifts(shifts);
            // The array is copied into a new list, so later changes to the caller's array do not
            // change the shifts used here.
            m_Shifts = new List<Shift>(shifts);

            // With the one-argument constructor all three indexes are -1. Process then leaves
            // every row unchanged until each index is set to 0 or more.
            this.TimestampColumnIndex = timestampColumnIndex;
            this.ShiftNameColumnIndex = shiftNameColumnIndex;
            this.ShiftStartColumnIndex = shiftStartColumnIndex;
        }

        /// <summary>
        /// Gets the shifts.
        /// </summary>
        protected List<Shift> Shifts
        {
            get { return m_Shifts; }
        }
        
        /// <summary>
        /// Gets or sets the timestamp column index.
        /// </summary>
        public int TimestampColumnIndex
        {
            get { return m_TimestampColumnIndex; }
            set { m_TimestampColumnIndex = value; }
        }

        /// <summary>
        /// Gets or sets the shift name column index.
        /// </summary>
        public int ShiftNameColumnIndex
        {
            get { return m_ShiftNameColumnIndex; }
            set { m_ShiftNameColumnIndex = value; }
        }

        /// <summary>
        /// Gets or sets the shift start column index.
        /// </summary>
        public int ShiftStartColumnIndex
        {
            get { return m_ShiftStartColumnIndex; }
            set { m_ShiftStartColumnIndex = value; }
        }

        /// <summary>
        /// Returns the <see cref="Shift"/> that contains the given timestamp.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        protected Shift GetContainingShift(DateTime timestamp)
        {
            Shift shift = null;

            // When shifts overlap, the first match in array order wins. Null is returned when no
            // shift contains the timestamp.
            foreach (Shift item in m_Shifts)
            {
                if (item.IsTimeInShift(timestamp))
                {
                    shift = item;
                    break;
                }
            }

            return shift;
        }

        /// <summary>
        /// Validates a list of shifts.
        /// </summary>
        /// <param name="shifts">Shifts to validate.</param>
        protected static void ValidateShifts(Shift[] shifts)
        {
            if (shifts == null)
            {
                throw new ArgumentNullException("shifts");
            }

            if (shifts.Length == 0)
            {
                throw new ArgumentException("At least one shift is required.", "shifts");
            }
        }

        #region IRowProcessor Members

        /// <summary>
        /// Sets the shift name and the shift start time based on the timestamp of the
        /// given data row.
        /// </summary>
        /// <param name="row">Datarow to update.</param>
        public void Process(DataRow row)
        {
            // A row is skipped if it is null, if any index is negative, or if its timestamp is
            // DBNull.
            if (row != null
                &&
                this.TimestampColumnIndex >= 0
                &&
                this.ShiftNameColumnIndex >= 0
                &&
                this.ShiftStartColumnIndex >= 0
                &&
                !row.IsNull(this.TimestampColumnIndex))
            {
                // The cast expects the timestamp column to hold DateTime values.
                DateTime timestamp = (DateTime)row[this.TimestampColumnIndex];
                Shift containingShift = this.GetContainingShift(timestamp);

                // A timestamp outside every shift leaves the name and start columns as they were.
                if (containingShift != null)
                {
                    row[this.ShiftNameColumnIndex] = containingShift.Name;
                    row[this.ShiftStartColumnIndex] = containingShift.GetStartTime();
                }
            }
        }

        #endregion
    }
}
