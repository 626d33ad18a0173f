/*
 * Gives every type argument T exactly one shared instance, built by the static field initializer
 * of a nested class, which the runtime runs once per closed type.
 */
namespace PrivOffUpload {
    public class pSingleton<T> where T : class, new()
    {
        protected pSingleton()
        {
        }

        public static T Instance
        {
            get { return pSingletonCreator<T>.CreatorInstance; }
        }

        private sealed class pSingletonCreator<S> where S : class, new()
        {
            public static S CreatorInstance
            {
                get { return _instance; }
            }

            public pSingletonCreator()
            {
            }

            private static readonly S _instance = new S();
        }
    }
}
