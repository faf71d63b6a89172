/*
 * Groups DisasterZipFile entries and a separate ExcludedFiles list under two identifying strings.
 */
using System.Collections.Generic; 

namespace Meldaro.Models.Models
{
    public class DisasterLogFile
    { 
        public string TicketID { get; set; }
        public string AssociatedTicket { get; set; }
        public List<DisasterZipFile> ZipFiles { get; set; }
        public List<DisasterFile> ExcludedFiles { get; set; }
    }
}
