/*
 * Clock actions set explicitly to 0 through 7; Surface, Shutdown and StartUp then take 8, 9 and
 * 10.
 */
namespace Cards.Documents;
public enum ClockAction {
    CLOCKIN = 0x0,
    CLOCKOUT = 0x1,
    JOB = 0x2,
    CODE = 0x3,
    LUNCH = 0x4,
    ERROR = 0x5,
    ABSENT = 0x6,
    NOTE = 0x7,
    Surface,
    Shutdown,
    StartUp
}
