/*
 * Plain data shapes for order lookups, with every value held as a string. The helper classes fill
 * Order, OrderDetails and OrderItems from query rows, and ODataHelper wraps them in OrderList or
 * OrderDetailsList with a success flag and an error message.
 */
using System;
using System.Collections.Generic;

namespace OMSDataHelper
{     
    public class Order
    {
        public String order_id { get; set; }
        public String advance_id { get; set; }
        public String customer_name { get; set; }
        public String order_date { get; set; }
        public String store_location { get; set; }
        public String current_status { get; set; }
        public String source { get; set; }

        public String product_type { get; set; }
    }

    public class OrderDetails
    {
        public String amount_paid { get; set; } 
        public String billing_address { get; set; }
        public String mobile_no { get; set; }
        public String currency { get; set; }
        public List<OrderItems> order_items { get; set; }
    }

    public class OrderItems
    {
        public String completion_date { get; set; }
        public String item_name { get; set; }
        public String item_weight { get; set; }
        public String stone_weight { get; set; }
        public String approx_rate { get; set; }
        public String quantity { get; set; }
        public String design_url { get; set; }
    }
    /// <summary>
    /// Used only inside the gold helper's image parsing, and only the first entry's URL reaches an
    /// item's design_url.
    /// </summary>
    public class images
    {
        public String image_url { get; set; }
    }

    public class OrderList
    {
        /// <summary>
        /// Holds the text "true" or "false", not a boolean.
        /// </summary>
        public String success { get; set; } 
        public String error_message { get; set; }
        /// <summary>
        /// This is a public field that starts empty, so a failure reply built with new still
        /// carries an empty list rather than null.
        /// </summary>
        public List<Order> data = new List<Order>();
    }

    public class OrderDetailsList
    {
        public String success { get; set; }
        public String error_message { get; set; }
        public List<OrderDetails> data = new List<OrderDetails>();
    }   
}
