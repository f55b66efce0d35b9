namespace BRAVITRA.Entities.DTO
{
    using BRAVITRA.Enums;
    using System;

    /// <summary>
    /// A row of the terminal's access_logs; time is Unix seconds and event an EventTypes code.
    /// </summary>
    public class Access_Logs
    {
        public long id;
        public long user_id;
        public ulong card_value;
        public long time;
        public int @event;
        public long portal_id;

        public DateTime Date => DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
        public EventTypes EventType => (EventTypes)@event;
    }
}
