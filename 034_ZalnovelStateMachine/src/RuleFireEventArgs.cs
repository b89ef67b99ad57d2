using System;

namespace Zalnovel.StateMachine
{
	/// <summary>
	/// Класс аргумента, содержащий ссылки на обрабатываемый объект и 
    /// сопровождающую операцию
	/// </summary>
    /// <typeparam name="MachineContext">Тип конечного автомата</typeparam>
    /// <typeparam name="OperationContext">Тип контекста операции.</typeparam>
    public class RuleFireEventArgs<MachineContext, OperationContext> : EventArgs
    {
		/// <summary>
		/// Ссылка на обрабатываемый контекст
		/// </summary>
		public MachineContext Context { get; set; }

		/// <summary>
		/// Ссылка на сопровождающую операцию
		/// </summary>
		public OperationContext Operation { get; set; }
	} // RuleFireEventArgs --------

	/// <summary>
	/// Класс аргумента, содержащий ссылки на обрабатываемый объект и 
    /// сопровождающую операцию и дополнительные параметры. Дополнительные 
    /// параметры позволяют навязать/переопределить поведение конечного автомата.
	/// </summary>
    /// <typeparam name="MachineContext">Тип конечного автомата</typeparam>
    /// <typeparam name="OperationContext">Тип контекста операции.</typeparam>
    public class BeforeFireEventArgs<MachineContext, OperationContext> : RuleFireEventArgs<MachineContext, OperationContext>
	{
		/// <summary>
		/// Установите значение в TRUE, если для срабатывания правила еще не
		/// наступили нужные условия и следует отменить срабатывание правила.
		/// </summary>
		public bool CancelFire { get; set; }

	} // -------
}
