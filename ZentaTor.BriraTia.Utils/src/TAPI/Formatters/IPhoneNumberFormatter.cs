/*
 * Phone number formatter contract that TAPIUtil selects by country code.
 */
namespace ZentaTor.BriraTia.Utils.TAPI.Formatters
{
    public interface IPhoneNumberFormatter
    {
        string Format(string phoneNumber);
        string PostProcess(string phoneNumber);
        bool CheckExcept(string phoneNumber);
    }
}
