using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    /// <summary>
    /// reconcile 결과를 나타내는 모델 클래스입니다.
    /// </summary>
    public class ReconcileResult
    {
        /// <summary>
        /// Reconcile을 수행한 페이지 목록입니다.
        /// </summary>
        public ReconcilePage[] ReconcilePages { get; set; }
    }
}
