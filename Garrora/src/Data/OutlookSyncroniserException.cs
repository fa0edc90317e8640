/*
 * Exception that hands its message to the base class and adds no other state.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Garrora.Data {
  public class OutlookSyncroniserException : System.Exception {
    public OutlookSyncroniserException(string s) : base(s) {
    }
  }
}
