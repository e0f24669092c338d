/*
 * Plain data row for an error log entry, holding the session number, type, name, description and
 * status as strings. The values are set in the constructor but stay writable afterwards, and bound
 * views get no change notification.
 */
namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels
{
    public class ErrorLogViewModel
    {
        public ErrorLogViewModel(string sessionNumber, string type, string name, string description, string status)
        {
            SessionNumber = sessionNumber;
            Type = type;
            Name = name;
            Description = description;
            Status = status;
        }

        public string SessionNumber { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
    }
}
