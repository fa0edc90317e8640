using System;

namespace Garrora
{
#if FRAMEWORK

    public class DatabaseRetry
    {
        public static RetryExitGarroraDelegate RetryExitGarrora;

        public static eDatabaseRetryOptions DisplayLoadingRetryMessage()
        {
            eDatabaseRetryOptions retry = eDatabaseRetryOptions.Exit; // we only exit for loading and saving problems
            if (Utils.isWeb())
            {
                return retry;
            }
            if (TConst.RETRY_MESSAGE_ON_SCREEN)
            {
                Console.WriteLine("Retry message already on screen");
                return retry;
            }
            try
            {
                TConst.RETRY_MESSAGE_ON_SCREEN = true;

                eDatabaseRetryOptions? selectionResult;
                if (TContext.Current.DataBaseProblemHandler == null)
                {
                    selectionResult = null;
                    using (TfrmDataConnectionProblem frm = new TfrmDataConnectionProblem())
                    {
                        frm.showIgnoreBtn = false;
                        if (frm.DoShowDialog())
                            selectionResult = frm.WindowResult;
                    }
                }
                else
                {
                    selectionResult = TContext.Current.DataBaseProblemHandler(true, true, false);
                }

                if (selectionResult != null)
                {
                    retry = (eDatabaseRetryOptions)selectionResult;
                    if (retry == eDatabaseRetryOptions.Exit)
                    {
                        TDbConfig.AssumeNoConfigFile = true;
                        TContext.Current.DbConfig.DatabaseType = Core.eDatabaseType.None;
                    }
                }
            }
            finally
            {
                TConst.RETRY_MESSAGE_ON_SCREEN = false;
            }
            return retry;
        }

        public static bool DisplayRetryMessage(Exception ex, Exception garroraGeneratedException, string methodName, string sql)
        {
            bool exitGarrora = false;
            bool retry = false;

            if (TContext.Current.DbConfig.TransportProtocol == Core.eTransportProtocol.Web)
            {
                return retry;
            }
            if (Utils.isWeb())
            {
                return retry;
            }
            if (Utils.isServer())
                return retry;
            if (TConst.RETRY_MESSAGE_ON_SCREEN)
            {
                Console.WriteLine("Retry message already on screen");
                return retry;
            }
            try
            {
                TConst.RETRY_MESSAGE_ON_SCREEN = true;
                eDatabaseRetryOptions? selectionResult;
                if (TContext.Current.DataBaseProblemHandler == null)
                {
                    selectionResult = null;
                    using (TfrmDataConnectionProblem frm = new TfrmDataConnectionProblem())
                    {
                        frm.showSelectConnectionBtn = false;
                        frm.showExitBtn = RetryExitGarrora != null;
                        if (frm.DoShowDialog())
                            selectionResult = frm.WindowResult;
                    }
                }
                else
                {
                    selectionResult = TContext.Current.DataBaseProblemHandler(false, true, false);
                }


                if (selectionResult != null)
                {
                    switch ((eDatabaseRetryOptions)selectionResult)
                    {
                        case eDatabaseRetryOptions.Exit:
                            exitGarrora = true;
                            break;
                        case eDatabaseRetryOptions.Ignore:
                            retry = false;
                            break;
                        case eDatabaseRetryOptions.ChangeConnection:
                            retry = false;
                            break;
                        case eDatabaseRetryOptions.Retry:
                            retry = true;
                            break;
                    }
                }
            }
            finally
            {
                TConst.RETRY_MESSAGE_ON_SCREEN = false;
            }
            if (exitGarrora && RetryExitGarrora != null)
            {
                RetryExitGarrora();
            }

            return retry;
        }



        public enum eDatabaseRetryOptions
        {
            Retry = 0,
            Ignore = 1,
            ChangeConnection = 2,
            Exit = 3
        }

        public delegate void RetryExitGarroraDelegate();
    }
#endif
}
