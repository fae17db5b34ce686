/*
 * Job kinds numbered from 1; ScanAndAction (3) equals ScanOnly | ActionOnly bitwise, although the
 * enum carries no Flags attribute.
 */
namespace DocumentCapture
{
    public enum ProjectType
    {
        /// <summary>
        /// スキャンのみ
        /// </summary>
        ScanOnly = 1,
        /// <summary>
        /// アクションのみ
        /// </summary>
        ActionOnly = 2,
        /// <summary>
        /// スキャンとアクション
        /// </summary>
        ScanAndAction = 3,
    }
}
