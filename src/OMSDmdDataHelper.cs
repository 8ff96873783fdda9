/*
 * Reads orders from the database named by the Connection_OMSDMD app setting through the
 * CustomerOderStatus stored procedure. It is called with a customer id and date range for order
 * summaries, or with an order id for item details. The constructor opens the connection, each
 * query closes it when finished and reopens it if needed, and Dispose closes it again. Rows are
 * mapped column by column into the model classes; a NULL column is skipped, so the matching field
 * stays null. Exceptions are rethrown to ODataHelper, which turns them into error replies.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OMSDataHelper
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Configuration;

    public class OMSDmdDataHelper : IDisposable
    {
        private SqlConnection cnn;
        public OMSDmdDataHelper()
        {
            cnn = new SqlConnection();
            // If the key is missing, the indexer returns null and ToString throws, so construction
            // fails before any query runs.
            cnn.ConnectionString = ConfigurationSettings.AppSettings["Connection_OMSDMD"].ToString();
            cnn.Open();
        }

        public List<Order> GetCustomerOrderData(String CustomerGlobalId, DateTime dtFrom, DateTime dtTo)
        {
            try
            {
                List<Order> objorder = new List<Order>();

                SqlCommand cmd = new SqlCommand();
                SqlDataReader dr = null;

                cmd.CommandText = "CustomerOderStatus";
                cmd.CommandType =CommandType.StoredProcedure;

                cmd.Parameters.Add(new SqlParameter("@globalCustomerID", CustomerGlobalId));
                cmd.Parameters.Add(new SqlParameter("@From_Date", dtFrom));
                cmd.Parameters.Add(new SqlParameter("@To_Date", dtTo));

                cmd.Connection = cnn;
                // The connection opened in the constructor is closed after each query, so a second
                // call on the same instance reopens it here.
                if (cnn.State != ConnectionState.Open) cnn.Open();

                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Order objord = new Order();

                    // GetOrdinal throws if the result lacks a column, which aborts the whole list;
                    // a NULL value only leaves the field null.
                    if (!dr.IsDBNull(dr.GetOrdinal("Order_Id")))
                        objord.order_id = dr.GetString(dr.GetOrdinal("Order_Id"));

                    if (!dr.IsDBNull(dr.GetOrdinal("order_date")))
                        objord.order_date = dr.GetDateTime(dr.GetOrdinal("order_date")).ToString("dd-MM-yyyy");

                    if (!dr.IsDBNull(dr.GetOrdinal("store_location")))
                        objord.store_location = dr.GetString(dr.GetOrdinal("store_location"));

                    if (!dr.IsDBNull(dr.GetOrdinal("Advance_id")))
                        objord.advance_id = dr.GetString(dr.GetOrdinal("Advance_id"));

                    if (!dr.IsDBNull(dr.GetOrdinal("Customer_name")))
                        objord.customer_name = dr.GetString(dr.GetOrdinal("Customer_name"));

                    if (!dr.IsDBNull(dr.GetOrdinal("current_status")))
                        objord.current_status = dr.GetString(dr.GetOrdinal("current_status"));

                    // Each row is tagged with its source so the merged list shows where it came
                    // from.
                    objord.source = "OMS DMD"; 
                    objorder.Add(objord); 
                }

                dr.Dispose();
                cmd.Dispose();
                // These cleanups run only when reading succeeds; after an exception the connection
                // stays open until Dispose closes it.
                cnn.Close();

               

                return objorder;

            }
            catch (Exception ex)
            {               
                throw ex;
            }
        }

        public List<OrderDetails> GetCustomerOrderFromId(String OrderId)
        {
            try
            {
                List<OrderDetails> objOrdDetails = new List<OrderDetails>();

                SqlCommand cmd = new SqlCommand();
                SqlDataReader dr = null;

                cmd.CommandText = "CustomerOderStatus";
                cmd.CommandType = CommandType.StoredProcedure;
                // This is the same procedure as the order list, chosen here by passing only the
                // order id.
                cmd.Parameters.Add(new SqlParameter("@order_id", OrderId));
                
                cmd.Connection = cnn;
                if (cnn.State != ConnectionState.Open) cnn.Open();

                dr = cmd.ExecuteReader();
                // All rows fold into this single OrderDetails, and each row adds one item.
                // mobile_no is overwritten per row, so the last non-NULL value wins. amount_paid,
                // billing_address and currency are never set here and stay null.
                OrderDetails objOrdDetail = new OrderDetails();
                objOrdDetail.order_items = new List<OrderItems>();
                Boolean blnHasData = false;
                    while (dr.Read())
                {
                    blnHasData = true;
                    OrderItems objOrdItem = new OrderItems();

                    if (!dr.IsDBNull(dr.GetOrdinal("Mobile")))
                        objOrdDetail.mobile_no = dr.GetString(dr.GetOrdinal("Mobile"));

                    if (!dr.IsDBNull(dr.GetOrdinal("OrdD_Qty")))
                        objOrdItem.quantity = dr.GetInt32(dr.GetOrdinal("OrdD_Qty")).ToString();

                    if (!dr.IsDBNull(dr.GetOrdinal("OrdD_MetalWt")))
                        objOrdItem.item_weight = dr.GetDecimal(dr.GetOrdinal("OrdD_MetalWt")).ToString();

                    if (!dr.IsDBNull(dr.GetOrdinal("OrdD_DiaWt")))
                        objOrdItem.stone_weight = dr.GetDecimal(dr.GetOrdinal("OrdD_DiaWt")).ToString();

                    if (!dr.IsDBNull(dr.GetOrdinal("PCatM_Name")))
                        objOrdItem.item_name = dr.GetString(dr.GetOrdinal("PCatM_Name"));
                     

                    if (!dr.IsDBNull(dr.GetOrdinal("design_url")))
                        objOrdItem.design_url = dr.GetString(dr.GetOrdinal("design_url"));

                  
                    objOrdDetail.order_items.Add(objOrdItem);
                }
                // With no rows the list stays empty, so the caller's AddRange adds nothing.
                if (blnHasData) objOrdDetails.Add(objOrdDetail);

                dr.Dispose();
                cmd.Dispose();
                cnn.Close();   

                return objOrdDetails;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region------------------------Utility Methods -----------------------------

        //Dispose Method 
        public void Dispose()
        {
            try
            {
                // Closes the connection only if it is open and swallows any error, so disposal
                // does not throw.
                if (cnn.State == ConnectionState.Open) cnn.Close();
            }
            catch (Exception)
            { }
        }
        #endregion

    }
}
