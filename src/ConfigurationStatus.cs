/*
 * Holds the configured lottery as a LotteryInfo built once by the constructor. The name comes from
 * LotteryHelper's table, and the group is derived from that name together with the enum's own name
 * used as code.
 */
namespace IntelligentPlanning
{
    /// <summary>
    /// The configured lottery of this client. The enum value of a lottery is also its id on the platforms.
    /// </summary>
    public class ConfigurationStatus
    {
        public enum LotteryType
        {
            CQSSC = 1,
            GD11X5 = 2,
            PK10 = 3,
            FC3D = 4,
            VRPK10 = 5,
            BTCUPDOWN = 6,
            BNBTCUPDOWN = 7,
            NEWETHLFFC = 8
        }

        public enum LotteryGroup
        {
            GPSSC,
            GP11X5,
            GPPK10,
            GP3D,
            PK6,
            UpDown
        }

        public enum AppType
        {
            Normal,
            OpenData
        }

        public class LotteryInfo
        {
            public string Name;
            public LotteryGroup Group;
            public LotteryType Type;
        }

        /// <summary>
        /// A type missing from the name table throws here. BNBTCUPDOWN reaches UpDown only through
        /// its code suffix.
        /// </summary>
        public ConfigurationStatus(LotteryType type)
        {
            string name = LotteryHelper.GetLotteryName(type);
            this.Lottery = new LotteryInfo { Name = name, Type = type, Group = LotteryHelper.GetLotteryGroup(name, LotteryHelper.GetLotteryCode(type)) };
        }

        public LotteryInfo Lottery { get; }
    }
}
