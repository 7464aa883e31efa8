/*
 * Stand-in for the platforms' sign-in, which is not rebuilt here: signing in only marks the
 * platform logged in. AgainLoginMain keeps the real retry rule around it.
 */
using System;

namespace IntelligentPlanning
{
    public partial class PTBase
    {
        public bool LoginMain()
        {
            this.PTLoginStatus = true;
            this.NeedRelogin = false;
            return true;
        }

        public bool VRWebLoginMain(ConfigurationStatus.LotteryType lottery)
        {
            return this.PTLoginStatus;
        }

        /// <summary>
        /// Counts the failure in FailCount and signs in again; once more than retryCount failures follow
        /// each other the platform is logged out and the main window warns.
        /// </summary>
        public bool AgainLoginMain(ConfigurationStatus.LotteryType lottery, string reply, int retryCount)
        {
            this.FailCount++;
            if (this.FailCount > retryCount)
            {
                this.PTLoginStatus = false;
                string message = string.Format("{0}登录失效，重试{1}次后停止。", this.PTName, retryCount);
                AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "登录失败", Message = message, DateTime = DateTime.Now });
                AppStatus.WarnMessage = message;
                return false;
            }
            return this.LoginMain();
        }
    }
}
