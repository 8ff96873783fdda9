/*
 * Public entry points that merge order data from two databases. The OMSGoldDataHelper query runs
 * first and its list becomes the result, then the OMSDmdDataHelper rows are appended, and each
 * helper is disposed by its using block. Outcomes are reported in the returned object: every path
 * returns a list whose success text and error_message describe what happened, and exceptions are
 * caught rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace OMSDataHelper
{
    public static class ODataHelper
    {
        public static OrderList GetOMSOrder(String GlobalCustomerId, String strDateFrom, String strDateTo)
        {
            try
            {
                OrderList objOrderlist = new OrderList();
                objOrderlist.data = new List<Order>();
                // A null date is not equal to String.Empty, so it passes this check, then fails
                // parsing and gets the "Invalid Date" reply.
                if (strDateFrom != String.Empty && strDateTo != String.Empty)
                {
                    // These defaults are overwritten by TryParseExact even when parsing fails, so
                    // an unparseable date becomes DateTime.MinValue, not ten days ahead; such a date
                    // is answered with "Invalid Date" before any query.
                    DateTime dtFrom = DateTime.Now.AddDays(10), dtTo = DateTime.Now.AddDays(10);
                    // The ddMMyyyy format needs exactly eight digits: day, month, then a
                    // four-digit year. Separators such as dashes make it fail. Both results are
                    // ANDed, so one bad date rejects the whole request.
                    Boolean blnValidDates = DateTime.TryParseExact(strDateFrom, "ddMMyyyy", null, System.Globalization.DateTimeStyles.None, out dtFrom);
                    blnValidDates &= DateTime.TryParseExact(strDateTo, "ddMMyyyy", null, System.Globalization.DateTimeStyles.None, out dtTo);
                    if (!blnValidDates)
                    {
                        objOrderlist.success = "false";
                        objOrderlist.error_message = "Invalid Date";
                        return objOrderlist;
                    }

                    using (var dbhelper = new OMSGoldDataHelper())
                    {
                        objOrderlist.data = dbhelper.GetCustomerOrderData(GlobalCustomerId, dtFrom, dtTo);
                    }
                    using (var dbhelper = new OMSDmdDataHelper())
                    {
                        // Rows are appended to the gold list, so gold orders come first. If this
                        // helper throws, the catch replaces the whole result and the gold rows are
                        // dropped.
                        objOrderlist.data.AddRange(dbhelper.GetCustomerOrderData(GlobalCustomerId, dtFrom, dtTo));
                    }   
                    objOrderlist.success = "true";
                    objOrderlist.error_message = "";
                }
                else
                {
                    objOrderlist.success = "false";
                    objOrderlist.error_message = "Date Missing";
                }

                return objOrderlist;

            }
            catch (Exception ex)
            {
                OrderList objOrderlist = new OrderList();
                objOrderlist.success = "false";
                // The stack trace is joined to the message text that goes back to the caller.
                objOrderlist.error_message = ex.Message + ex.StackTrace;
                return objOrderlist;
            }
        }

       

        public static OrderDetailsList GetOMSOrderDetails(String OrderId)
        {
            try
            {
                OrderDetailsList objOrderdetailslist = new OrderDetailsList();
                objOrderdetailslist.data = new List<OrderDetails>();
                if (OrderId != String.Empty)
                {
                    int oId = 0;
                    // A non-numeric id leaves oId at 0, which skips the gold query. For example,
                    // "A12" searches only the second source, while "0042" is sent to gold as "42".
                    int.TryParse(OrderId, out oId);

                    //Get It From OMSGOLD
                    if (oId != 0)
                    {
                        using (var dbhelper = new OMSGoldDataHelper())
                        {
                            objOrderdetailslist.data = dbhelper.GetCustomerOrderFromOrderId(oId.ToString());
                        }
                    }

                        // This runs for every non-empty id and passes the raw text rather than the
                        // parsed number.
                        using (var dbhelper = new OMSDmdDataHelper())
                        {
                            objOrderdetailslist.data.AddRange(dbhelper.GetCustomerOrderFromId(OrderId));
                        }

                    objOrderdetailslist.success = "true";
                    objOrderdetailslist.error_message = "";
                }
                else
                {
                    objOrderdetailslist.success = "false";
                    objOrderdetailslist.error_message = "Date Missing";
                }

                return objOrderdetailslist;

            }
            catch (Exception ex)
            {
                OrderDetailsList objOrderdetailslist = new OrderDetailsList();
                objOrderdetailslist.success = "false";
                // Unlike GetOMSOrder, this reply carries only the message, with no stack trace.
                objOrderdetailslist.error_message = ex.Message;
                return objOrderdetailslist;
            }

        }

    }
}
