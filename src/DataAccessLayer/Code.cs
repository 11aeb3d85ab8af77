using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

namespace DataAccessLayer
{



    /// <summary>
    /// Status codes for request results; only 200 counts as success in RequestResult.
    /// </summary>
    public static class Code
    {

        public static int Success = 200;

        public static int Failed = 400;

        /// <summary>
        /// Пустой запрос
        /// </summary>
        public static int EmptyDestination = 401;

        /// <summary>
        /// Неправильный запрос
        /// </summary>
        public static int InvalidDestination = 402;

        /// <summary>
        /// Ошибка работы с www
        /// </summary>
        public static int WwwError = 403;

        /// <summary>
        /// Проблема Ub
        /// </summary>
        public static int UWRNetworkError = 1;

        /// <summary>
        /// HTTP ошибка Ub
        /// </summary>
        public static int UWRHTTPError = 2;

        /// <summary>
        /// Ошибка извлечения данных из источника
        /// </summary>
        public static int ExtractionFailed = 404;

        /// <summary>
        /// Извлечение данных из источника не реализовано
        /// </summary>
        public static int ExtractionIsNotImplemented = 405;

        /// <summary>
        /// 408 is defined after 405 but precedes 406 and 407 in value order.
        /// </summary>
        public static int InputForExtractionIsNullOrEmpty = 408;

        public static int EmptyResponse = 406;

        public static int ErrorResponse = 407;
    }
}
