/*
 * Data shape for checking a card hit's status, with a derived flag that tells whether a result is
 * still pending.
 */
using System;

namespace norvinia.Model
{
    public class CardHitCheck
    {
        public int IsValid { get; set; }
        public string response_protocol { get; set; }
        public string response_error { get; set; }
        public int IsWaiting
        {
            get
            {
                if (IsValid == 1 && String.IsNullOrEmpty(response_protocol) && String.IsNullOrEmpty(response_error)) return 1;
                // IsValid of 0 means waiting even if a protocol or error is present. Any other
                // value gives 0.
                if (IsValid == 0) return 1;
                return 0;
            }
        }
    }
}
