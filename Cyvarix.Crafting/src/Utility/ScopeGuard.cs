namespace Cyvarix.Crafting.Utility
{
    public class ScopeGuard : IDisposable
    {
        private readonly Action _startOp;
        private readonly Action _endOp;
        private bool _disposedValue;

        public ScopeGuard(Action startOp, Action endOp)
        {
            _startOp = startOp;
            _endOp = endOp;
            startOp();
        }

        public ScopeGuard(Action endOp)
        {
            _endOp = endOp;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _endOp();
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ScopeGuard"/> class.
        /// </summary>
        ~ScopeGuard()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
