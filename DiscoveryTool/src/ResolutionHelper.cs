/*
 * Builds the list of video resolutions to offer for a set of device product codes and one stream
 * slot. GetOverallResolutionList is the entry point. It reads a stream number from the last
 * character of a stream name, then asks GetResolutionList for every resolution each code supports
 * on that stream. It then removes duplicates and has SortResolution order the result by pixel
 * area, largest first. GetResolutionList records in the instance field productCodeNotFound whether
 * any code was missing from its table, and AreAllProductCodesValid returns that field, so it
 * reflects only the latest lookup on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace DiscoveryTool
{
    class ResolutionHelper
    {
        #region resolution constants

        /// <summary>
        /// Each constant holds a "WIDTHxHEIGHT" string with a lowercase x and digits on both sides.
        /// SortResolution splits on the last x and parses both halves, so a new constant must keep
        /// that shape. The string value, not the constant name, is what callers receive and what
        /// Distinct compares. There are 38 constants, so a deduplicated list can never hold more
        /// than 38 entries.
        /// </summary>
        public const string RES_2592x1944 = "2592x1944";

        public const string RES_2304x1296 = "2304x1296";

        public const string RES_2048x1536 = "2048x1536";

        public const string RES_1936x1936 = "1936x1936";

        public const string RES_1920x1440 = "1920x1440";

        public const string RES_1920x1200 = "1920x1200";

        public const string RES_1920x1080_1080P = "1920x1080";

        public const string RES_1920x720 = "1920x720";

        public const string RES_1664x936 = "1664x936";

        public const string RES_1600x1200 = "1600x1200";

        public const string RES_1600x1000 = "1600x1000";

        public const string RES_1600x900 = "1600x900";

        public const string RES_1280x960 = "1280x960";

        public const string RES_1280x720_720P = "1280x720";

        public const string RES_1024x768 = "1024x768";

        public const string RES_1024x640 = "1024x640";

        public const string RES_1024x576 = "1024x576";

        public const string RES_960x720 = "960x720";

        public const string RES_960x540 = "960x540";

        public const string RES_832x520 = "832x520";

        public const string RES_800x600 = "800x600";

        public const string RES_800x450 = "800x450";

        public const string RES_768x576 = "768x576";

        public const string RES_768x480 = "768x480";

        public const string RES_720x480_D1 = "720x480";

        /// <summary>
        /// The value is 704x480, so lists that add this constant show 704x480. Because the strings
        /// differ, it is kept apart from RES_720x480_D1 after Distinct.
        /// </summary>
        public const string RES_720x480_4CIF = "704x480";

        public const string RES_704x240_2CIF = "704x240";

        public const string RES_640x480 = "640x480";

        public const string RES_640x400 = "640x400";

        public const string RES_640x360 = "640x360";

        public const string RES_480x360 = "480x360";

        public const string RES_480x270 = "480x270";

        public const string RES_384x288 = "384x288";

        public const string RES_384x240 = "384x240";

        public const string RES_384x216 = "384x216";

        public const string RES_352x240_CIF = "352x240";

        public const string RES_320x180 = "320x180";

        public const string RES_160x90 = "160x90";

        #endregion

        /// <summary>
        /// GetResolutionList sets this to true when at least one product code reaches the default
        /// branch. It is cleared at the start of every GetResolutionList call, so it describes only
        /// the most recent call on this instance.
        /// </summary>
        private bool productCodeNotFound = false;

        /// <summary>
        /// No setup is needed; productCodeNotFound starts false from its initializer.
        /// </summary>
        public ResolutionHelper() { }

        /// <summary>
        /// This method will return a list of strings that represents the distinct resolutions supported by the given product codes for the stream number passed in.
        /// </summary>
        /// <param name="productCodes"></param>
        /// <param name="streamNumber"></param>
        /// <returns></returns>
        public List<string> GetOverallResolutionList(List<string> productCodes, string streamNumber)
        {
            List<string> resolutionsToShow = new List<string>();
            // This starts empty so that if anything in the try block throws before the assignment,
            // the caller gets an empty list rather than null.
            List<string> resolutionList = new List<string>();
            // The parse below overwrites this value. If the parse throws, the value is never used,
            // because the exception skips the lookup.
            int streamNumInt = 1;

            try
            {
                //Get the stream number from the last character
                streamNumInt = Convert.ToInt32(streamNumber.Substring(streamNumber.Length - 1));

                //Get the resolution based on the number of streams already used - streamNum
                resolutionList = GetResolutionList(streamNumInt, productCodes).Distinct().ToList();

                //Sort the resolutions from largest to smallest
                resolutionList = SortResolution(resolutionList);

            }

            catch (Exception ex)
            {
                // Exceptions from the try block go to trace output and are swallowed. The method
                // then returns whatever resolutionList held, which is the empty initial list when
                // the stream parse fails or when a null product code or null productCodes list
                // throws inside GetResolutionList.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            // This is reached on both success and failure. On success the list holds distinct
            // strings ordered by area, largest first.
            return resolutionList;
        }

        /// <summary>
        /// For each product code in order, this appends the resolutions that code supports, so the
        /// result is a union in table order, unsorted and possibly with repeats. Only the groups
        /// with a nested stream switch look at streamNum; every other group adds the same list for
        /// any stream. A null productCodes throws at the Count check, and an empty list gets a
        /// two-entry fallback.
        /// </summary>
        public List<string> GetResolutionList(int streamNum, List<string> productCodes)
        {
            // The flag is reset first so that an unknown code from a previous call does not carry
            // into this call's result.
            productCodeNotFound = false;

            List<string> resolutionList = new List<string>();

            // With no codes, the else branch supplies 1920x1080 and 1280x720 and leaves the flag
            // false.
            if (productCodes.Count > 0)
            {
                foreach (string tmpProductCode in productCodes)
                {
                    // Matching is an exact, case-sensitive string comparison, so a code with
                    // different letter case or stray whitespace falls to default. A null code also
                    // lands in default, since no case label matches null.
                    switch (tmpProductCode)
                    {
                        //2MP

                        #region 2MP
                        case "IPS02D2ICWTT":
                        case "IPS02D2ICWIT":
                        case "IPS02D2OCWTT":
                        case "IPS02D2OCWIT":
                        case "IPS02D2ISWTT":
                        case "IPS02D2ISWIT":
                        case "IPS02D2OSWTT":
                        case "IPS02D2OSWIT":
                        case "IPS02D2ICBTT":
                        case "IPS02D2ICBIT":
                        case "IPS02D2OCBTT":
                        case "IPS02D2OCBIT":
                        case "IPS02D2ISBTT":
                        case "IPS02D2ISBIT":
                        case "IPS02D2OSBTT":
                        case "IPS02D2OSBIT":
                        case "IPS02D3ICWTT":
                        case "IPS02D3ICWIT":
                        case "IPS02D3ISWTT":
                        case "IPS02D3ISWIT":
                        case "IPS02D3ICBTT":
                        case "IPS02D3ICBIT":
                        case "IPS02D3ISBTT":
                        case "IPS02D3ISBIT":
                        case "IPL02D2ICWCT":
                        case "IPL02D2ISWCT":
                        case "IPL02D3ICWCT":
                        case "IPL02D3ISWCT":
                        case "IPS02D0OCWTT":
                        case "IPS02D4OCWTT":
                        case "IPS02D0OSWTT":
                        case "IPS02D4OSWTT":
                        case "IPS02D0OCBTT":
                        case "IPS02D4OCBTT":
                        case "IPS02D0OSBTT":
                        case "IPS02D4OSBTT":
                        case "IPP02P60CWTT":
                            // For these codes, stream 1 gets 13 sizes, stream 2 gets 9 by dropping
                            // stream 1's four largest, and stream 3 gets 8 by also dropping
                            // 1280x720. Any other streamNum adds nothing for the code.
                            switch (streamNum)
                            {
                                case 1:
                                    // Insertion order here does not decide the final order.
                                    // 1664x936 (1,557,504 pixels) is added before 1600x1000
                                    // (1,600,000), and SortResolution swaps them so 1600x1000
                                    // comes first.
                                    resolutionList.Add(RES_1920x1200);
                                    resolutionList.Add(RES_1920x1080_1080P);
                                    resolutionList.Add(RES_1664x936);
                                    resolutionList.Add(RES_1600x1000);
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x640);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_832x520);
                                    resolutionList.Add(RES_768x480);
                                    resolutionList.Add(RES_640x400);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_384x240);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 2:
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x640);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_832x520);
                                    resolutionList.Add(RES_768x480);
                                    resolutionList.Add(RES_640x400);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_384x240);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 3:
                                    resolutionList.Add(RES_1024x640);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_832x520);
                                    resolutionList.Add(RES_768x480);
                                    resolutionList.Add(RES_640x400);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_384x240);
                                    resolutionList.Add(RES_384x216);
                                    break;
                            }
                            // This break ends the product-code switch; the inner break only left
                            // the stream switch.
                            break;
                        #endregion

                        //3MP
                        #region 3MP
                        case "IPS03D2ICWTT":
                        case "IPS03D2ICWIT":
                        case "IPS03D2OCWTT":
                        case "IPS03D2OCWIT":
                        case "IPS03D2ISWTT":
                        case "IPS03D2ISWIT":
                        case "IPS03D2OSWTT":
                        case "IPS03D2OSWIT":
                        case "IPS03D2ICBTT":
                        case "IPS03D2ICBIT":
                        case "IPS03D2OCBTT":
                        case "IPS03D2OCBIT":
                        case "IPS03D2ISBTT":
                        case "IPS03D2ISBIT":
                        case "IPS03D2OSBTT":
                        case "IPS03D2OSBIT":
                        case "IPS03D3ICWTT":
                        case "IPS03D3ICWIT":
                        case "IPS03D3ISWTT":
                        case "IPS03D3ISWIT":
                        case "IPS03D3ICBTT":
                        case "IPS03D3ICBIT":
                        case "IPS03D3ISBTT":
                        case "IPS03D3ISBIT":
                        case "IPL03D2ICWCT":
                        case "IPL03D2ISWCT":
                        case "IPL03D3ICWCT":
                        case "IPL03D3ISWCT":
                        case "IPS03D0OCWTT":
                        case "IPS03D4OCWTT":
                        case "IPS03D0OSWTT":
                        case "IPS03D4OSWTT":
                        case "IPS03D0OCBTT":
                        case "IPS03D4OCBTT":
                        case "IPS03D0OSBTT":
                        case "IPS03D4OSBTT":
                            // Unlike the group above, the later streams here are not subsets of
                            // stream 1. Stream 2 adds 1920x720 and 768x576, and stream 3 adds
                            // 768x576 and 960x720, none of which stream 1 lists.
                            switch (streamNum)
                            {
                                case 1:
                                    resolutionList.Add(RES_2048x1536);
                                    resolutionList.Add(RES_1920x1440);
                                    resolutionList.Add(RES_1920x1080_1080P);
                                    resolutionList.Add(RES_1600x1200);
                                    resolutionList.Add(RES_1280x960);
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x768);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 2:
                                    resolutionList.Add(RES_1920x720);
                                    resolutionList.Add(RES_1024x768);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_768x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 3:
                                    // 960x720 (691,200 pixels) is added after 1024x576 (589,824),
                                    // so sorting moves it to the front of stream 3's list.
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_960x720);
                                    resolutionList.Add(RES_768x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;
                            }
                            break;
                        #endregion

                        //5MP
                        #region 5MP
                        case "IPS05D2ICWTY":
                        case "IPS05D2ICWIY":
                        case "IPS05D2OCWTY":
                        case "IPS05D2OCWIY":
                        case "IPS05D2ISWTY":
                        case "IPS05D2ISWIY":
                        case "IPS05D2OSWTY":
                        case "IPS05D2OSWIY":
                        case "IPS05D2ICBTY":
                        case "IPS05D2ICBIY":
                        case "IPS05D2OCBTY":
                        case "IPS05D2OCBIY":
                        case "IPS05D2ISBTY":
                        case "IPS05D2ISBIY":
                        case "IPS05D2OSBTY":
                        case "IPS05D2OSBIY":
                        case "IPS05D3ICWTY":
                        case "IPS05D3ICWIY":
                        case "IPS05D3ISWTY":
                        case "IPS05D3ISWIY":
                        case "IPS05D3ICBTY":
                        case "IPS05D3ICBIY":
                        case "IPS05D3ISBTY":
                        case "IPS05D3ISBIY":
                        case "IPL05D2ICWCY":
                        case "IPL05D2ISWCY":
                        case "IPL05D3ICWCY":
                        case "IPL05D3ISWCY":
                        case "IPS05D0OCWTY":
                        case "IPS05D4OCWTY":
                        case "IPS05D0OSWTY":
                        case "IPS05D4OSWTY":
                        case "IPS05D0OCBTY":
                        case "IPS05D4OCBTY":
                        case "IPS05D0OSBTY":
                        case "IPS05D4OSBTY":
                            // Stream 2 is stream 1 without 2592x1944 and 1920x1440, giving 12 of
                            // 14 entries. Stream 3 is the same eight sizes as stream 3 of the
                            // group above.
                            switch (streamNum)
                            {
                                case 1:
                                    resolutionList.Add(RES_2592x1944);
                                    resolutionList.Add(RES_1920x1440);
                                    resolutionList.Add(RES_1920x1080_1080P);
                                    resolutionList.Add(RES_1600x1200);
                                    resolutionList.Add(RES_1280x960);
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x768);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_768x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 2:
                                    resolutionList.Add(RES_1920x1080_1080P);
                                    resolutionList.Add(RES_1600x1200);
                                    resolutionList.Add(RES_1280x960);
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x768);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_768x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;

                                case 3:
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_960x720);
                                    resolutionList.Add(RES_768x576);
                                    resolutionList.Add(RES_640x480);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    resolutionList.Add(RES_384x216);
                                    break;
                            }
                            break;
                        #endregion

                        //D2
                        #region D2
                        case "ADCi210-D111":
                        case "ADCi210-D011":
                        case "ADCi210-D121":
                        case "ADCi210-D021":
                        case "ADCi210-D113":
                        case "ADCi210-D013":
                        case "ADCi210-D123":
                        case "ADCi210-D023":
                            // This group and each group after it, up to the IFS codes, ignore
                            // streamNum, so every stream slot is offered the same sizes. After
                            // sorting, 720x480 (345,600 pixels) leads 704x240 (168,960) and
                            // 352x240 (84,480).
                            resolutionList.Add(RES_720x480_D1);
                            resolutionList.Add(RES_704x240_2CIF);
                            resolutionList.Add(RES_352x240_CIF);
                            break;
                        #endregion

                        //Big BAD 8
                        #region Big BAD 8
                        case "ADCi600-M111":
                            // Every size here has a 16:9 shape, for example 1280/720 and 480/270,
                            // and they are added in descending area.
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_800x450);
                            resolutionList.Add(RES_640x360);
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_320x180);
                            break;
                        #endregion

                        //ADCi810
                        #region ADCi810
                        case "ADCi610-M111":
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_800x450);
                            resolutionList.Add(RES_640x360);
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_320x180);
                            break;
                        #endregion

                        //Ultra 8
                        #region Ultra 8
                        case "ADCi600-D111":
                        case "ADCi600-D011":
                        case "ADCi600-D131":
                        case "ADCi600-D031":
                        case "ADCi600-D113":
                        case "ADCi600-D013":
                        case "ADCi600-D133":
                        case "ADCi600-D033":
                        case "ADCi600-D121":
                        case "ADCi600-D021":
                        case "ADCi600-D141":
                        case "ADCi600-D041":
                        case "ADCi600-D123":
                        case "ADCi600-D023":
                        case "ADCi600-D143":
                        case "ADCi600-D043":
                        case "ADCi600-D321":
                        case "ADCi600-D341":
                        case "ADCi600-D323":
                        case "ADCi600-D343":
                        case "ADCi600-D521":
                        case "ADCi600-D541":
                        case "ADCi600-D523":
                        case "ADCi600-D543":
                            // These are added smallest first. Sorting later yields 1280x720, then
                            // 704x480 from RES_720x480_4CIF, then 352x240.
                            resolutionList.Add(RES_352x240_CIF);
                            resolutionList.Add(RES_720x480_4CIF);
                            resolutionList.Add(RES_1280x720_720P);
                            break;
                        #endregion

                        case "ADCi610-D111":
                        case "ADCi610-D011":
                        case "ADCi610-D131":
                        case "ADCi610-D031":
                        case "ADCi610-D113":
                        case "ADCi610-D013":
                        case "ADCi610-D133":
                        case "ADCi610-D033":
                        case "ADCi610LT-D111":
                        case "ADCi610LT-D113":
                        case "ADCi610-D121":
                        case "ADCi610-D021":
                        case "ADCi610-D141":
                        case "ADCi610-D041":
                        case "ADCi610-D123":
                        case "ADCi610-D023":
                        case "ADCi610-D143":
                        case "ADCi610-D043":
                        case "ADCi610-D321":
                        case "ADCi610-D341":
                        case "ADCi610-D323":
                        case "ADCi610-D343":
                        case "ADCi610-D521":
                        case "ADCi610-D541":
                        case "ADCi610-D523":
                        case "ADCi610-D543":
                            // This group adds both RES_704x240_2CIF and RES_720x480_4CIF, so its
                            // sorted list runs 1920x1080, 1280x720, 704x480, 704x240, 352x240.
                            resolutionList.Add(RES_352x240_CIF);
                            resolutionList.Add(RES_704x240_2CIF);
                            resolutionList.Add(RES_720x480_4CIF);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_1920x1080_1080P);
                            break;

                        case "ADCi610-M022":
                            // These ten sizes match the IP camera group below entry for entry.
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1600x900);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_1024x576);
                            resolutionList.Add(RES_960x540);
                            resolutionList.Add(RES_800x450);
                            resolutionList.Add(RES_640x360);
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_320x180);
                            resolutionList.Add(RES_160x90);
                            break;

                        #region ADCi825

                        case "ADCi825-F311":
                        case "ADCi825-F312":
                            // 1936x1936 is 3,748,096 pixels, so it sorts ahead of 1920x1080.
                            // Repeats in this list, like those across codes, are removed only by
                            // the Distinct call in GetOverallResolutionList; a direct caller of
                            // this method sees every Add.
                            resolutionList.Add(RES_1936x1936);
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1600x900);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_1024x576);
                            resolutionList.Add(RES_960x540);
                            resolutionList.Add(RES_800x450);
                            resolutionList.Add(RES_640x360);
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_320x180);                            
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_480x270);                            
                            break;
                        #endregion

                        //IPCameras
                        #region IPCameras
                        case "ADCi625-P132":
                        case "ADCi625-P232":
                        case "ADCi625-P121":
                        case "ADCi625-P122":
                        case "ADCi625-P123":
                        case "ADCi625-P124":
                        case "ADCi625-P221":
                        case "ADCi625-P222":
                        case "ADCi625-P223":
                        case "ADCi625-P224":
                        case "IPS02P6ANBTT":
                        case "IPP02P6ANBTT":
                        case "IPS02P6OCWTT":
                        case "IPS02P6BCWTT":
                        case "IPS02P6OSWTT":
                        case "IPS02P6BSWTT":
                        case "IPP02P6OCWTT":
                        case "IPP02P6BCWTT":
                        case "IPP02P6OSWTT":
                        case "IPP02P6BSWTT":
                            // Entries are added in strictly descending area, from 2,073,600 down
                            // to 14,400 for 160x90, so sorting leaves their relative order
                            // unchanged.
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1600x900);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_1024x576);
                            resolutionList.Add(RES_960x540);
                            resolutionList.Add(RES_800x450);
                            resolutionList.Add(RES_640x360);
                            resolutionList.Add(RES_480x270);
                            resolutionList.Add(RES_320x180);
                            resolutionList.Add(RES_160x90);
                            break;
                        #endregion

                        //D1 - Jade
                        #region D1
                        case "ADCi600F-X002":
                        case "ADCi600F-X002a":
                        case "ADCi600F-B521":
                        case "ADCi600F-B521a":
                        case "ADCi600F-D111":
                        case "ADCi600F-D111a":
                        case "ADCi600F-D021":
                        case "ADCi600F-D021a":
                            // Descending area again: 921,600, 480,000, 345,600, 307,200, then
                            // 84,480 pixels.
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_800x600);
                            resolutionList.Add(RES_720x480_D1);
                            resolutionList.Add(RES_640x480);
                            resolutionList.Add(RES_352x240_CIF);
                            break;
                        #endregion

                        //D1 - Topaz
                        #region D1
                        case "ADCi800F-D111":
                        case "ADCi800F-D111a":
                        case "ADCi800F-X002":
                        case "ADCi800F-X002a":
                        case "ADCi800F-B521":
                        case "ADCi800F-B521a":
                        case "ADCi800F-D021":
                        case "ADCi800F-D021a":

                            // 2048x1536 (3,145,728 pixels) outranks 2304x1296 (2,985,984) in
                            // SortResolution even though the latter is wider. The sort compares
                            // area, not width.
                            resolutionList.Add(RES_2048x1536);
                            resolutionList.Add(RES_2304x1296);
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1280x960);
                            resolutionList.Add(RES_1280x720_720P);
                            resolutionList.Add(RES_800x600);
                            resolutionList.Add(RES_720x480_D1);
                            resolutionList.Add(RES_720x480_4CIF);
                            resolutionList.Add(RES_640x480);
                            resolutionList.Add(RES_352x240_CIF);
                            break;
                        #endregion

                        #region Big BAD 2

                        case "IFS03D1ICWTT":
                        case "IFS03D1OCWIT":
                        case "IFS03XNANWTT":
                        case "IFS03B1BNWIT":
                            // This uses the same stream split as the first groups, with 4, 5 and 3
                            // sizes for streams 1, 2 and 3. Stream 3 is the last three entries of
                            // stream 2.
                            switch (streamNum)
                            {
                                case 1:
                                    resolutionList.Add(RES_2048x1536);
                                    resolutionList.Add(RES_1920x1080_1080P);
                                    resolutionList.Add(RES_1664x936);
                                    resolutionList.Add(RES_1280x720_720P);
                                    break;

                                case 2:
                                    resolutionList.Add(RES_1280x720_720P);
                                    resolutionList.Add(RES_1024x576);
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    break;

                                case 3:
                                    resolutionList.Add(RES_640x360);
                                    resolutionList.Add(RES_480x360);
                                    resolutionList.Add(RES_384x288);
                                    break;
                            }
                            break;
                        #endregion


                        // Unknown codes still produce a usable list of 1920x1080 and 1280x720,
                        // plus 1936x1936 when the test below passes. The flag is set so callers
                        // can detect the miss through AreAllProductCodesValid.
                        default:
                            Trace.WriteLine("Missing product code from resolution lookup table: " + tmpProductCode);
                            productCodeNotFound = true;
                            //If fisheye
                            if (!tmpProductCode.Equals("") && (tmpProductCode.Length > 6) && (tmpProductCode.Substring(5, 1).Equals("F")))
                            {
                                resolutionList.Add(RES_1936x1936);
                            }
                            // These two are added for every unknown code, so several unknown codes
                            // produce repeats that only a later Distinct removes.
                            resolutionList.Add(RES_1920x1080_1080P);
                            resolutionList.Add(RES_1280x720_720P);
                            break;

                    }
                }
            } 
            else
            {
                resolutionList.Add(RES_1920x1080_1080P);
                resolutionList.Add(RES_1280x720_720P);
            }

            // The list is returned unsorted and possibly with repeats. Callers other than
            // GetOverallResolutionList receive it exactly as appended.
            return resolutionList;
        }

        /// <summary>
        /// This method will sort a List of string of 1000x1000 format. Do not pass in Lists that have Strings of another formatting standard/
        /// </summary>
        /// <param name="resolutionList"></param>
        /// <returns></returns>
        private List<string> SortResolution(List<string> resolutionList)
        {
            // tempList holds one pixel area per string, at the same index as the string in
            // resolutionList. The two lists stay parallel through the sort.
            List<int> tempList = new List<int>();

            //Get a list of ints being the total number of pixels of each resolution
            foreach (string tmpString in resolutionList)
            {
                // The string is split at the last x. "1920x1080" gives index 4, width 1920, height
                // 1080 and area 2,073,600. A string with no x gives index -1, and Substring(0, -1)
                // throws ArgumentOutOfRangeException. A non-digit half makes Convert.ToInt32 throw
                // FormatException, which GetOverallResolutionList catches.
                int index = tmpString.LastIndexOf("x");
                tempList.Add(Convert.ToInt32(tmpString.Substring(0, index)) * Convert.ToInt32(tmpString.Substring(index + 1)));
            }

            //Arrange the two matching List from highest to smallest
            int tempInt;
            string tmpString1;
            // This is an exchange sort. For each writeIndex, every later entry with a larger area
            // is swapped in, so after the inner loop that position holds the largest remaining
            // area. An empty or single-entry list skips the loop, because 0 < -1 and 0 < 0 are
            // false.
            for (int writeIndex = 0; writeIndex < tempList.Count-1; writeIndex++)
            {
                for (int sortIndex = writeIndex + 1; sortIndex < tempList.Count; sortIndex++)
                {
                    // Strict less-than means equal areas are never swapped. Trace for
                    // ["1280x720","1920x1080","640x360"] with areas [921600, 2073600, 230400]:
                    // writeIndex 0 swaps with index 1, giving ["1920x1080","1280x720","640x360"].
                    // Nothing else moves.
                    if (tempList[writeIndex] < tempList[sortIndex])
                    {
                        // Both lists swap together so the area at each index keeps describing the
                        // string at that index. Swapping only one list would compare later strings
                        // against stale areas.
                        tempInt = tempList[writeIndex];
                        tmpString1 = resolutionList[writeIndex];

                        resolutionList[writeIndex] = resolutionList[sortIndex];
                        tempList[writeIndex] = tempList[sortIndex];

                        tempList[sortIndex] = tempInt;
                        resolutionList[sortIndex] = tmpString1;

                    }

                }
            }

            // This is the same list instance that was passed in, now reordered, so the caller's
            // list has changed too.
            return resolutionList;
        }

        /// <summary>
        /// Returns productCodeNotFound unchanged. It is true when the last GetResolutionList call
        /// met at least one code outside the table, and false otherwise, including before any call.
        /// </summary>
        public bool AreAllProductCodesValid()
        {
            return productCodeNotFound;
        }
    }
}
