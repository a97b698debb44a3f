/*
 * Gives fixed values 0 to 7 to connection and auto-run states, with the AUTORUN values ascending
 * from mode on to finish.
 */
namespace ObvoRo.Others
{
  public  enum CCD_STATUS
    {
        NONE = 0,
        CONNECT = 1,
        DISCONNECT = 2,
        AUTORUN_MODE_ON = 3,
        AUTORUN_GRAB_START = 4,
        AUTORUN_GRAB_DONE = 5,
        AUTORUN_RECEIVE_RESULT = 6,
        AUTORUN_FINISH = 7
    }
}
