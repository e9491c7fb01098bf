/*
 * Record that is posted to the exception logging service and comes back from it. The factory
 * stores the exception as Newtonsoft JSON text, stamps it with server local time and copies the
 * branch id as given, null included.
 */
using System;
using Newtonsoft.Json;

namespace DALTATO.ApiCoreBase
{
    public class ExceptionsLoggingDto
    {
        public Guid Id { get; set; }
        public int? BranchId { get; set; }
        public DateTime CreationDate { get; set; }
        public string ExceptionMessage { get; set; }
        public Exception Exception { get; set; }
        public static ExceptionsLoggingDto CreateFactory(Exception ex, int? branchId) {
            return new ExceptionsLoggingDto {
                ExceptionMessage = JsonConvert.SerializeObject(ex),
                Id = new Guid(), 
                CreationDate = DateTime.Now,
                BranchId = branchId
            };
        }
    }
}
