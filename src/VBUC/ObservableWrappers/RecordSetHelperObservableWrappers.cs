using Miberia.WebMap.Common.Core.ObservableWrapper;
using UpgradeHelpers.DB.ADO;
using UpgradeHelpers.DB.DAO;

namespace Miberia.Web.VBUC.ObservableWrappers
{
    /// <summary>
    /// Lets the host track a DAO record set, which is not observable itself.
    /// </summary>
    public class DaoRecordSetHelperObservableWrapper : ObservableWrapper<DAORecordSetHelper>
    {
        public DaoRecordSetHelperObservableWrapper(DAORecordSetHelper model) : base(model)
        {
        }
    }

    /// <summary>
    /// Lets the host track an ADO record set, which is not observable itself.
    /// </summary>
    public class AdoRecordSetHelperObservableWrapper : ObservableWrapper<ADORecordSetHelper>
    {
        public AdoRecordSetHelperObservableWrapper(ADORecordSetHelper model) : base(model)
        {
        }
    }
}
