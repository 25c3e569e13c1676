/*
 * Response shapes: ReturnData carries skill, update and audit fields plus code, msg and debug,
 * alongside several small error and value holders.
 */
using System;

namespace taldevo
{
    public class ReturnData
    {
        public int skill_id;
        public bool update_status;
        public int audit_num;

        public int code;
        public String msg;
        public String debug;


        /// <summary>
        /// A default instance starts with code 0 and update_status false.
        /// </summary>
        public ReturnData()
        {
            this.code = 0;
            this.update_status = false;
        }

        /// <summary>
        /// The argument is not stored in code, which is always -1000; it only appears inside msg,
        /// so 500 gives {"code":500,"message":"未知错误"}.
        /// </summary>
        public ReturnData(int code)
        {
            this.code = -1000;
            this.msg = "{\"code\":"+ code + ",\"message\":\"未知错误\"}";
        }
    }

    public class Err
    {
        public ErrorMsg error;
    }
    public class ErrorMsg
    {
        public int code;
        public String msg;
        public String debug;
    }

    public class msg
    {
        public int code;
        public String message;
        public Error error;
    }
    public class Error
    {
        public int code;
        public String msg;
        public String debug;
    }
    public class value
    {
        public String exectype;
        public String execvalue;
    }
}
