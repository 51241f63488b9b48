/*
 * Declares a factory that builds one service together with its facilities.
 */
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Host.Construction
    {
    public interface IServiceConstructor
        {
        IServiceAndAssociatedFacilities Construct ( );
        }

    }
