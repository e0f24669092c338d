namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    ///   The result of one light guide validation test: the unit's serial number and what each axis measured.
    /// </summary>
    public class LightGuideValidationTestResult
    {
        /// <summary>
        /// Kept apart from the serialized fields; only the property setter below reports changes to
        /// the parent item.
        /// </summary>
        private bool isSelected;

        public string SerialNumber { get; set; }

        public DateTime Timestamp { get; set; }

        public LightGuideValidationTestResultStatus Status { get; set; }

        public AxisResult[] AxisResults { get; set; } = new AxisResult[0];

        /// <summary>
        ///   Gets or sets whether the result is one of those the limits are set from.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                // A result that is not yet attached to a project item can still be selected; the
                // parent is told only once the link is set.
                this.ParentProjectItem?.NotifyTestResultsSelectionChanged();
            }
        }

        /// <summary>
        /// Not serialized, so this link is null after loading until the owning item sets it again.
        /// </summary>
        [JsonIgnore]
        internal LightGuideValidationTestProjectItem ParentProjectItem { get; set; }

        /// <summary>
        /// Requires ParentProjectItem to be set; the parent item carries out the deletion.
        /// </summary>
        public void Delete()
        {
            this.ParentProjectItem.DeleteTestResult(this);
        }
    }
}
