/*
 * Identifies seven call view buttons by fixed integer values 0 through 6.
 */
namespace ZentaTor.BriraTia.UI.Controls.Calls
{
    public enum CallViewButtonsEnum
    {
        cvbHold = 0,
        cvbMSN = 1,
        cvbEmail = 2,
        cvbCallBack = 3,
        cvbSkype = 4,
        cvbHangup = 5,
        cvbAnswer = 6
    }
}
