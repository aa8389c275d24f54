// Stand-in for the Revit API, not the real thing: transactions as Revit orders them. Only one
// top-level transaction can be open in a document: starting another throws
// InvalidOperationException, as Revit does. A sub-transaction needs an open transaction; a group
// cannot start inside a transaction. Roll-back undoes the changes recorded since the start.
using System;

namespace Autodesk.Revit.DB
{
	public class Transaction : IDisposable
	{
		private readonly Document _doc;
		private TransactionStatus _status = TransactionStatus.Uninitialized;
		private int _mark;
		private FailureHandlingOptions _failureOptions = new FailureHandlingOptions();

		public Transaction(Document document) : this(document, string.Empty) { }
		public Transaction(Document document, string name)
		{
			_doc = document ?? throw new ArgumentNullException(nameof(document));
			Name = name;
		}

		public void SetName(string name) => Name = name;
		internal string Name { get; private set; }

		public TransactionStatus Start()
		{
			if(_status == TransactionStatus.Started) throw new InvalidOperationException("The transaction has already been started.");
			if(string.IsNullOrEmpty(Name)) throw new InvalidOperationException("The transaction has no name.");
			if(_doc.OpenTransaction != null)
				throw new InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet, or the document is in a state in which it cannot start a new transaction.");
			// A linked document is read-only: the transaction does not start and says so.
			if(_doc.IsLinked) return _status = TransactionStatus.Error;
			_doc.OpenTransaction = this;
			_mark = _doc.UndoLog.Count;
			_status = TransactionStatus.Started;
			return _status;
		}

		public TransactionStatus Commit()
		{
			CheckStarted();
			if(_doc.OpenSubTransactions.Count > 0) throw new InvalidOperationException("A sub-transaction is still open.");
			_doc.OpenTransaction = null;
			// Changes stay recorded only while a group may still roll them back.
			if(_doc.OpenGroups.Count == 0) _doc.UndoLog.Clear();
			_status = TransactionStatus.Committed;
			return _status;
		}

		/// <summary>
		/// RollBack is internal in this stub, so outside code can roll a transaction back only by
		/// disposing it while it is started; Revit's Transaction.RollBack is public.
		/// </summary>
		internal TransactionStatus RollBack()
		{
			CheckStarted();
			while(_doc.OpenSubTransactions.Count > 0) _doc.OpenSubTransactions.Pop().Abandon();
			_doc.UndoTo(_mark);
			_doc.OpenTransaction = null;
			_status = TransactionStatus.RolledBack;
			return _status;
		}

		public FailureHandlingOptions GetFailureHandlingOptions() => _failureOptions;
		public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureOptions = options;

		private void CheckStarted()
		{
			if(_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
		}

		public void Dispose()
		{
			if(_status == TransactionStatus.Started) RollBack();
		}
	}

	public class SubTransaction : IDisposable
	{
		private readonly Document _doc;
		private TransactionStatus _status = TransactionStatus.Uninitialized;
		private int _mark;

		public SubTransaction(Document document) { _doc = document ?? throw new ArgumentNullException(nameof(document)); }

		public TransactionStatus Start()
		{
			if(_status == TransactionStatus.Started) throw new InvalidOperationException("The sub-transaction has already been started.");
			if(_doc.OpenTransaction == null)
				throw new InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
			_mark = _doc.UndoLog.Count;
			_doc.OpenSubTransactions.Push(this);
			_status = TransactionStatus.Started;
			return _status;
		}

		public TransactionStatus Commit()
		{
			CheckInnermost();
			_doc.OpenSubTransactions.Pop();
			_status = TransactionStatus.Committed;
			return _status;
		}

		/// <summary>
		/// Internal here as well, unlike Revit's public SubTransaction.RollBack.
		/// </summary>
		internal TransactionStatus RollBack()
		{
			CheckInnermost();
			_doc.OpenSubTransactions.Pop();
			_doc.UndoTo(_mark);
			_status = TransactionStatus.RolledBack;
			return _status;
		}

		internal void Abandon() => _status = TransactionStatus.RolledBack;

		private void CheckInnermost()
		{
			if(_status != TransactionStatus.Started) throw new InvalidOperationException("The sub-transaction has not been started.");
			if(_doc.OpenSubTransactions.Peek() != this) throw new InvalidOperationException("An inner sub-transaction is still open.");
		}

		public void Dispose()
		{
			if(_status == TransactionStatus.Started) RollBack();
		}
	}

	public class TransactionGroup : IDisposable
	{
		private readonly Document _doc;
		private TransactionStatus _status = TransactionStatus.Uninitialized;
		private int _mark;

		/// <summary>
		/// The name is ignored in this stub, unlike Revit, which gives it to the group.
		/// </summary>
		public TransactionGroup(Document document, string name)
		{
			_doc = document ?? throw new ArgumentNullException(nameof(document));
		}

		public TransactionStatus Start()
		{
			if(_status == TransactionStatus.Started) throw new InvalidOperationException("The transaction group has already been started.");
			if(_doc.OpenTransaction != null)
				throw new InvalidOperationException("A transaction group cannot be started while a transaction is open.");
			if(_doc.IsLinked)
				throw new InvalidOperationException("The document is a linked file; a transaction group cannot be started.");
			_mark = _doc.UndoLog.Count;
			_doc.OpenGroups.Push(this);
			_status = TransactionStatus.Started;
			return _status;
		}

		public TransactionStatus RollBack()
		{
			CheckInnermost();
			_doc.UndoTo(_mark);
			return End(TransactionStatus.RolledBack);
		}

		private TransactionStatus End(TransactionStatus status)
		{
			CheckInnermost();
			_doc.OpenGroups.Pop();
			if(_doc.OpenGroups.Count == 0) _doc.UndoLog.Clear();
			_status = status;
			return _status;
		}

		private void CheckInnermost()
		{
			if(_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction group has not been started.");
			if(_doc.OpenTransaction != null) throw new InvalidOperationException("A transaction is still open in the group.");
			if(_doc.OpenGroups.Peek() != this) throw new InvalidOperationException("An inner transaction group is still open.");
		}

		public void Dispose()
		{
			if(_status == TransactionStatus.Started) RollBack();
		}
	}

	public class FailureHandlingOptions
	{
		/// <summary>
		/// The preprocessor is dropped and never called here, unlike Revit, which keeps it and
		/// calls it when the transaction's failures are processed.
		/// </summary>
		public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) => this;
	}

	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	/// <summary>No failures are raised by this stand-in, so the list is always empty.</summary>
	public class FailuresAccessor
	{
		private readonly System.Collections.Generic.List<FailureMessageAccessor> _messages = new System.Collections.Generic.List<FailureMessageAccessor>();
		public System.Collections.Generic.IList<FailureMessageAccessor> GetFailureMessages() => _messages;
		public void DeleteWarning(FailureMessageAccessor message) => _messages.Remove(message);
	}

	public class FailureMessageAccessor
	{
		private readonly FailureSeverity _severity;
		internal FailureMessageAccessor(FailureSeverity severity) { _severity = severity; }
		public FailureSeverity GetSeverity() => _severity;
	}
}
