using System;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.VSS;

using BradaTro.UMPolling.Remote;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// Summary description for Queue1.
	/// </summary>
	public class Queue1:Queue
	{
		const string _cat = "UMPoll";
		public Queue1()
		{
			QueueNumber = 0;
		}



		FbConnection fbconn = null;
		FbTransaction fbtrans = null;
		Int32 persistCount = 0;

		public long Add(string sourceKey, string parentSourceKey, string hash, string folderURL,
			BradaTro.UMPolling.Remote.Operation oper, string msg_id, DateTime receivedDateTime,string userGUID, BradaTro.UMPolling.Remote.FolderType folderType)
		{
			if (msg_id.Length>=255)
				msg_id=msg_id.Substring(0,254);

			using (vssWriterListener.CheckVssParticipation()) 
			{
				long retval=0;
				try
				{
					if ( fbconn == null )
					{
						fbconn = new FbConnection( connectionStr );
						fbconn.Open();
						persistCount=1;
						fbtrans = fbconn.BeginTransaction();
					}
					FbCommand cmd = new FbCommand();

					cmd.Connection = fbconn;
					cmd.Transaction = fbtrans;
					cmd.CommandText = "ADDNEWITEM";
					cmd.CommandType = System.Data.CommandType.StoredProcedure;

					FbParameter param1 = new FbParameter();
					param1.FbDbType = FbDbType.VarChar;
					param1.Value = folderURL;
					param1.Size=500;	
					param1.ParameterName = "@FOLDERURL";
					cmd.Parameters.Add(param1);

					FbParameter param2 = new FbParameter();
					param2.FbDbType = FbDbType.VarChar;
					param2.Value = sourceKey;
					param2.Size=900;	
					param2.ParameterName = "@SOURCEKEY";
					cmd.Parameters.Add(param2);
				
					FbParameter param3 = new FbParameter();
					param3.FbDbType = FbDbType.VarChar;
					param3.Size=900;		//microsoft max SourceKey length   900/2
					param3.Value = parentSourceKey;
					param3.ParameterName = "@PARENTSOURCEKEY";
					cmd.Parameters.Add(param3);
				
					FbParameter param4 = new FbParameter();
					param4.FbDbType = FbDbType.VarChar;
					param4.Value = hash;
					param4.Size = 255;
					param4.ParameterName = "@HASH";
					cmd.Parameters.Add(param4);
				
					FbParameter param5 = new FbParameter();
					param5.FbDbType = FbDbType.TimeStamp;
					param5.Value = DateTime.Now;
					param5.ParameterName = "@LASTCHECKED";
					cmd.Parameters.Add(param5);

					short opertemp=(short)oper;
					FbParameter param6 = new FbParameter();
					param6.FbDbType = FbDbType.SmallInt;
					param6.Value=opertemp;
					param6.ParameterName="@OPERATION";
					cmd.Parameters.Add(param6);

					FbParameter param7 = new FbParameter();
					param7.FbDbType = FbDbType.VarChar;
					param7.Value=msg_id;
					param7.ParameterName="@MSG_ID";
					cmd.Parameters.Add(param7);

					FbParameter param8 = new FbParameter();
					param8.FbDbType = FbDbType.TimeStamp;
					param8.Value=receivedDateTime;
					param8.ParameterName="@RECEIVED_DT";
					cmd.Parameters.Add(param8);

					FbParameter param9 = new FbParameter();
					param9.FbDbType=FbDbType.VarChar;
					param9.Size=50;
					param9.Value=userGUID;
					param9.ParameterName="@USERGUID";
					cmd.Parameters.Add(param9);

					short folderTypeTemp=(short)folderType;
					FbParameter param10 = new FbParameter();
					param10.FbDbType = FbDbType.SmallInt;
					param10.Value=folderTypeTemp;
					param10.ParameterName="@FOLDERTYP";
					cmd.Parameters.Add(param10);

					//Adding output parameter
					FbParameter param11 = new FbParameter();
					param11.FbDbType = FbDbType.BigInt;
					param11.Direction=System.Data.ParameterDirection.Output;
					param11.ParameterName="@RETVAL";
					cmd.Parameters.Add(param11);

					cmd.ExecuteNonQuery();				
			
					retval = (long) param11.Value;

					if (persistCount%50==0)
					{
						CloseAndPersist();
					}
					persistCount++;			

					//Adding into Retry Array with initial Value 0
					try
					{
						lock (Queue.retryListKeep.SyncRoot)
						{							
							Queue.retryListKeep.Add(retval,0);
						}
					}
					catch{}

					return retval;
				}
				catch(FbException e)
				{
					throw new Exception("Failed to Add" ,e);
				}
			} 
		}

		public void CloseAndPersist()
		{
			if ( fbtrans != null )
			{
				fbtrans.Commit();
				fbtrans = null;
			}
			if ( fbconn != null )
			{
				fbconn.Close();
				fbconn = null;
			}
		}

		#region logging

		static void debug(string s)
		{
			System.Diagnostics.Trace.WriteLine(s,_cat);
		}
		static void warning(string s)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("warning:{0}",s),_cat);
		}
		static void error(string s)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("error:{0}",s),_cat);
		}
		#endregion
	}


}
