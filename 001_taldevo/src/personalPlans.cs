/*
 * Response shape holding a code and message, plus a result with a count and a list of skills.
 */
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;

namespace taldevo
{
    public class PersonalPlans
    {
       
        public int code;
        public string message;
        public ResultContent result;
    }

    public class ResultContent
    {
        public int count;
        public List<Skill> skills;
    }



    



}
