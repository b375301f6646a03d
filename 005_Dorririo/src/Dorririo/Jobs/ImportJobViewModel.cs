/*
 * Turns imported tabular rows into job records and saves them through the job service. The
 * constructor fills the base class's column-to-property map. ImportItemsAsync then passes the base
 * class's Data rows and the converted map to a DataImporter. Each job it returns gets a fresh id
 * and a status message, and is then handed to SaveIfNew along with the OverwriteExisting flag.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;


namespace DorriRio.Jobs
{
    public class ImportJobViewModel : BaseImportViewModel<job>
    {
        JobFunctionService _jobs;
        public ImportJobViewModel(JobFunctionService jobs, ILocator loc) : base(loc)
        {
            _jobs = jobs;
            SetupProperties();
        }
        void SetupProperties()
        {
            // Each entry pairs a column heading with a job property path. The last two use dotted
            // paths into the job's address and name their generic types explicitly.
            _properties = [
                new ("Job #", "number"),
                new ("Contract #", "ContractNo"),
                new ("Job Name", "name"),
                new ("Job Type", "jobType"),
                new ("License City", "LicenseCity"),
                new ("County", "County"),
                new ("Contract Amount","ContractAmount"),
                new ("Date Written", "date"),
                new ("Date Billed Complete", "DateBilledComlete"),
                new ("Total Amount Billed", "TotalAmountBilled"),
                new ("Customer", "customer"),
                new ("Contact", "Contact"),
                new PropertyMappingInfo<job, string>("Address", "address.address1"),
                new PropertyMappingInfo<job, string>("City", "address.city")
                ];
        }


        public override string DisplayName => "Import Jobs";

        public override async Task ImportItemsAsync()
        {
            var imp = new Cards.Documents.Tools.DataImporter<job>(Data.ToList(), ConvertDictionary());
            var jobs = imp.ImportData();

            foreach(var j in jobs)
            {
                // A new id is assigned before saving, so imported rows do not keep any id the
                // importer produced.
                j.SetNewId();
                // Updated for each job in turn, so the status shows which job number is being
                // saved.
                ImportStatus = "Importing Job: " + j.number;
                await _jobs.SaveIfNew(j, OverwriteExisting);

            }
        }
    }
}
