/*
 * Reads orders from the database named by Connection_OMSGold, working like OMSDmdDataHelper but
 * with different procedures and column names. A customer id and date range give order summaries,
 * and an order id gives one details record whose items may carry a design image. The constructor
 * opens the connection, each query closes it when done and reopens it if needed, and Dispose
 * closes it. For details, HasColumn checks each row for the optional OrderTypeId and Images
 * columns. GetImageFromXML then turns the Images text, an XML fragment, into URLs using a format
 * chosen from configuration.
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
    using System.Xml;

    public class OMSGoldDataHelper : IDisposable
    {
        private SqlConnection cnn;

        public OMSGoldDataHelper()
        {
            cnn = new SqlConnection();
            // If the key is missing, the indexer returns null and ToString throws, so construction
            // fails before any query runs.
            cnn.ConnectionString = ConfigurationSettings.AppSettings["Connection_OMSGold"].ToString();
            cnn.Open();
        }

        public List<Order> GetCustomerOrderData(String CustomerGlobalId, DateTime dtFrom, DateTime dtTo)
        {
            try
            {
                List<Order> objorder = new List<Order>();

                SqlCommand cmd = new SqlCommand();
                SqlDataReader dr = null;

                cmd.CommandText = "spGetOrderDetailsFromGlobalCustomerId";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@GlobalCustomerId", CustomerGlobalId));
                cmd.Parameters.Add(new SqlParameter("@DateFrom", dtFrom));
                cmd.Parameters.Add(new SqlParameter("@DateTo", dtTo));

                cmd.Connection = cnn;
                // This reopens the connection, because the previous query on this instance closed
                // it.
                if (cnn.State != ConnectionState.Open) cnn.Open();

                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Order objord = new Order();

                    if (!dr.IsDBNull(dr.GetOrdinal("OrderDetailId")))
                        objord.order_id = dr.GetInt32(dr.GetOrdinal("OrderDetailId")).ToString();

                    if (!dr.IsDBNull(dr.GetOrdinal("OrderDate")))
                        objord.order_date = dr.GetDateTime(dr.GetOrdinal("OrderDate")).ToString("dd-MM-yyyy");

                    if (!dr.IsDBNull(dr.GetOrdinal("OrganizationName")))
                        objord.store_location = dr.GetString(dr.GetOrdinal("OrganizationName"));

                    if (!dr.IsDBNull(dr.GetOrdinal("AdvanceId")))
                        objord.advance_id = dr.GetString(dr.GetOrdinal("AdvanceId"));

                    if (!dr.IsDBNull(dr.GetOrdinal("CustomerName")))
                        objord.customer_name = dr.GetString(dr.GetOrdinal("CustomerName"));

                    if (!dr.IsDBNull(dr.GetOrdinal("CustomerStatus")))
                        objord.current_status = dr.GetString(dr.GetOrdinal("CustomerStatus"));
                    // Each row is tagged with its source so the merged list shows where it came
                    // from.
                    objord.source = "OMS GOLD";
                    objorder.Add(objord);
                }

                dr.Dispose();
                cmd.Dispose();
                // These cleanups run only on success; after an exception the connection stays open
                // until Dispose closes it.
                cnn.Close();

                return objorder;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<OrderDetails> GetCustomerOrderFromOrderId(String OrderId)
        {
            try
            {
                List<OrderDetails> objOrdDetails = new List<OrderDetails>();

                SqlCommand cmd = new SqlCommand();
                SqlDataReader dr = null;

                cmd.CommandText = "spGetOrderDetailsFromOrderId_MobApp";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@OrderId", OrderId));
                cmd.Connection = cnn;
                if (cnn.State != ConnectionState.Open) cnn.Open();

                dr = cmd.ExecuteReader();
                OrderDetails objOrdDetail = new OrderDetails();
                  // Header fields this procedure does not supply are set to empty text rather than
                  // left null. stone_weight and approx_rate are treated the same way for each item
                  // below.
                  objOrdDetail.amount_paid = "";
                objOrdDetail.billing_address="";
                objOrdDetail.currency="";
                objOrdDetail.order_items = new List<OrderItems>();
                Boolean blnHasData = false;
                while (dr.Read())
                {
                    
                    // Reset on each row so that a row without OrderTypeId uses the default image
                    // format, not the previous row's type.
                    int intOrderTypeId = 0;
                    blnHasData = true;
                    OrderItems objOrdItem = new OrderItems();
                    objOrdItem.stone_weight = "";
                    objOrdItem.approx_rate = "";
               
                    if (!dr.IsDBNull(dr.GetOrdinal("CustomerMobile")))
                        objOrdDetail.mobile_no = dr.GetString(dr.GetOrdinal("CustomerMobile"));

                    if (!dr.IsDBNull(dr.GetOrdinal("ExpectedDate")))
                        objOrdItem.completion_date = dr.GetDateTime(dr.GetOrdinal("ExpectedDate")).ToString("dd-MM-yyyy");

                    if (!dr.IsDBNull(dr.GetOrdinal("Quantity")))
                        objOrdItem.quantity = dr.GetInt32(dr.GetOrdinal("Quantity")).ToString();

                    if (!dr.IsDBNull(dr.GetOrdinal("Weight")))
                        objOrdItem.item_weight = dr.GetDecimal(dr.GetOrdinal("Weight")).ToString();                   

                    if (!dr.IsDBNull(dr.GetOrdinal("SubTypeName")))
                        objOrdItem.item_name = dr.GetString(dr.GetOrdinal("SubTypeName"));

                    // Both optional columns are probed by name on each row because the result may
                    // not include them. The required columns above throw if absent.
                    if (HasColumn(dr, "OrderTypeId"))
                    {
                        if (!dr.IsDBNull(dr.GetOrdinal("OrderTypeId")))
                            intOrderTypeId = dr.GetInt32(dr.GetOrdinal("OrderTypeId"));
                    }
                    // Stays empty when there is no Images column, the value is NULL, no images are
                    // parsed, or parsing fails.
                    objOrdItem.design_url = "";
                    if (HasColumn(dr, "Images"))
                    {
                        if (!dr.IsDBNull(dr.GetOrdinal("Images")))
                            {
                                String strImages = dr.GetString(dr.GetOrdinal("Images"));
                                List<images> oMKModelImages = GetImageFromXML(strImages, intOrderTypeId);
                                if (oMKModelImages != null)
                                {
                                    if (oMKModelImages.Count > 0)
                                        objOrdItem.design_url = oMKModelImages[0].image_url;
                                }
                            }
                    }

                    objOrdDetail.order_items.Add(objOrdItem);
                }
                // Zero rows give an empty list, not an empty record.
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

        /// <summary>
        /// Scans the row's field names one by one, ignoring case, so "images" matches a column
        /// named "Images". It is called twice per row, so its cost grows with rows times columns.
        /// </summary>
        public bool HasColumn(IDataRecord dr, string columnName)
        {

            for (int i=0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        #region ---------------Utility Methods----------------
      
        
        private List<images> GetImageFromXML(String strXMLdata, int intOrderTypeId)
        {
            try
            {
                // An empty string returns null, which the caller treats the same as no images.
                if (strXMLdata != string.Empty)
                {
                    String imageurl = "";
                    // Type 1 selects the imageUrlFormat_Personalized setting. Every other value,
                    // including 0 when the column is absent or NULL, uses imageUrlFormat.
                    if (intOrderTypeId == 1)
                        imageurl = ConfigurationSettings.AppSettings["imageUrlFormat_Personalized"].ToString();
                    else
                        imageurl = ConfigurationSettings.AppSettings["imageUrlFormat"].ToString();

                    // The column holds sibling Images elements with no single root, so they are
                    // wrapped in a ModelImages root to parse as one document.
                    strXMLdata = "<ModelImages>" + strXMLdata + "</ModelImages>";
                List<images> oMKModels = new List<images>();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strXMLdata);
                XmlNode docNode = doc.DocumentElement;

                XmlNodeList oXmlNodeModels = docNode.SelectNodes("Images");
                foreach (XmlNode oNodeModels in oXmlNodeModels)
                {
                    images oMKModel = new images();
                    // Each ImageUrl text replaces the {image} placeholder; format "img/{image}"
                    // and text "a.jpg" give "img/a.jpg". An Images element with no ImageUrl child
                    // makes SelectSingleNode return null, and the resulting exception makes the
                    // whole call return null.
                    oMKModel.image_url = imageurl.Replace("{image}", oNodeModels.SelectSingleNode("ImageUrl").InnerText);
                    // A URL is dropped only when the format and text together produce empty text.
                    if (oMKModel.image_url != "")
                    {
                        oMKModels.Add(oMKModel);
                    }                  
                }
                return oMKModels;
                }
                return null;
            }
            catch (Exception)
            {
                // Malformed XML, a missing config key or any other error yields null instead of
                // failing the details query.
                return null;
            }
        }        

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
