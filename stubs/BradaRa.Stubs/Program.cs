// Stand-in for the BradaRa servers: the local HTTP server is written by the services issue.
return 0;
