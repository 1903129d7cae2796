WHERE lower(T.TAR_ID) = lower({0})
