using System;

namespace LorsaTix
{
    public static class RightBusiness
    {
        public static string GetChannelByUserNo(string userNo) { throw new NotImplementedException(); }
    }
}
